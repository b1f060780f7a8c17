/*
 * Message wrapping a startup InitConfig by reference, so later edits to that object show through
 * it.
 */
using Valrivan.ZenlaLia.DM_Lite.Models.DTO;

namespace Valrivan.ZenlaLia.DM_Lite.Models.Messages
{
    public class InitAppConfigMessage
    {
        public InitConfig InitConfig
        {
            get;
            private set;
        }

        public InitAppConfigMessage(InitConfig initConfig)
        {
            InitConfig = initConfig;
        }
    }
}

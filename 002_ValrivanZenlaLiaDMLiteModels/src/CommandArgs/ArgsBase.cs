/*
 * Base for parsed command-line argument sets: an argstype tag plus a log text hook that returns
 * empty unless overridden.
 */
using CommandLine;

namespace Valrivan.ZenlaLia.DM_Lite.Models.CommandArgs
{
    public class ArgsBase
    {
        [Option("argstype")]
        public ArgsType ArgsType { get; set; }

        public virtual string ToLogString()
        {
            return string.Empty;
        }
    }
}

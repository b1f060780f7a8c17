/*
 * Message carrying the URL for single-content app setup, set once by the constructor.
 */
namespace Valrivan.ZenlaLia.DM_Lite.Models.Messages
{
    public class InitAppSingleContentMessage
    {
        public string Url
        {
            get;
            private set;
        }

        public InitAppSingleContentMessage(string url)
        {
            Url = url;
        }
    }
}

/*
 * Two message types: one with no members, signalled by its type alone, and one naming a browser by
 * an integer identifier.
 */
namespace Valrivan.ZenlaLia.DM_Lite.Models.Messages
{
    public class CloseBalloonMessage
    {
    }
    
    public class CloseCefBrowserMessage
    {
        public int Identifier
        {
            get;
            private set;
        }

        public CloseCefBrowserMessage(int identifier)
        {
            Identifier = identifier;
        }
    }
}

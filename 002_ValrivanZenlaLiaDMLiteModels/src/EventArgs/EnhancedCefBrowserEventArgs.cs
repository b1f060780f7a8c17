/*
 * Event data naming a browser by id and carrying an untyped data context that readers must cast;
 * both are set once in the constructor.
 */
namespace Valrivan.ZenlaLia.DM_Lite.Models.EventArgs
{
    public class EnhancedCefBrowserEventArgs:System.EventArgs
    {
        public string BrowserId
        {
            get;
            private set;
        }

        public object DataContext
        {
            get;
            private set;
        }

        public EnhancedCefBrowserEventArgs(string browserId, object dataContext)
        {
            BrowserId = browserId;
            DataContext = dataContext;
        }
    }
}

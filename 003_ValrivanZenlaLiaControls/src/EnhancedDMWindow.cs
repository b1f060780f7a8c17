namespace Valrivan.ZenlaLia.Controls
{
    /// <summary>
    /// Base of the main window and the dialogs; they use only what Window and DMWindow give.
    /// </summary>
    public class EnhancedDMWindow : DMWindow
    {
    }
}

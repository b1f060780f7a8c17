using System.Windows.Controls;

namespace Valrivan.ZenlaLia.Controls
{
    /// <summary>
    /// Menu item of the application's menus; keeps MenuItem's default style.
    /// </summary>
    public class EnhancedMenuItem : MenuItem
    {
    }
}

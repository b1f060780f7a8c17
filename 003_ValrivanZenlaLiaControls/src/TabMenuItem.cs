using System.Windows.Controls;

namespace Valrivan.ZenlaLia.Controls
{
    /// <summary>
    /// Container of one tab in a TabMenuPanel; keeps ListBoxItem's default style.
    /// </summary>
    public class TabMenuItem : ListBoxItem
    {
    }
}

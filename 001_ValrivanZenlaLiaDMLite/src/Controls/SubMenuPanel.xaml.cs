/*
 * Builds a grid of menu links from a list of MenuSetting objects for display inside a MenuItem's
 * drop-down. The constructor loads shared styles and templates from application resources and then
 * runs InitUI. InitUI sizes the grid, and SetLinks fills it, with GetHyperlinkText building each
 * cell. Each top-level setting gets its own column, with its name in row 0 and its sub-settings in
 * the rows below. Clicking a link closes the hosting submenu and then notifies both LinkClick and
 * LinkCommand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using Valrivan.ZenlaLia.DM_Lite.Models.DTO;
using Valrivan.ZenlaLia.Utils.Helpers;

namespace Valrivan.ZenlaLia.DM_Lite.Controls
{
    public partial class SubMenuPanel : UserControl
    {
        /// <summary>
        /// Invoked from Hyperlink_Click with the original hyperlink sender and event args, after
        /// the hosting submenu has been closed.
        /// </summary>
        public EventHandler<RoutedEventArgs> LinkClick;
        /// <summary>
        /// Executed on each link click with the clicked MenuSetting, or with null if the sender is
        /// not a Hyperlink.
        /// </summary>
        public ICommand LinkCommand { get; set; }

        /// <summary>
        /// These resources are looked up once, in the constructor; the "as" casts leave a field
        /// null if a key is missing or holds another type.
        /// </summary>
        private readonly Style _emptyTabSubMenuItemStyle;
        private readonly DataTemplate _newIconDataTemplate;
        private readonly DataTemplate _hotIconDataTemplate;
        private readonly Style _topSubMenuTextStyle;
        private readonly Style _topSubMenuLinkStyle;
        private readonly Style _topSubMenuSplitRectStyle;

        public SubMenuPanel(IEnumerable<MenuSetting> menuSettings)
        {
            InitializeComponent();

            _emptyTabSubMenuItemStyle = Application.Current.Resources["EmptyTabSubMenuItem"] as Style;
            _newIconDataTemplate = Application.Current.Resources["NewIconDataTemplate"] as DataTemplate;
            _hotIconDataTemplate = Application.Current.Resources["HotIconDataTemplate"] as DataTemplate;

            _topSubMenuTextStyle = Application.Current.Resources["TopSubMenuTextStyle"] as Style;
            _topSubMenuLinkStyle = Application.Current.Resources["TopSubMenuLinkStyle"] as Style;
            _topSubMenuSplitRectStyle = Application.Current.Resources["TopSubMenuSplitRectStyle"] as Style;

            InitUI(menuSettings);

            // The hosting MenuItem can only be found once the panel is in the visual tree, so its
            // restyling waits for Loaded.
            this.Loaded += new RoutedEventHandler(SubMenuPanel_Loaded);
        }

        void SubMenuPanel_Loaded(object sender, RoutedEventArgs e)
        {
            // Replaces the hosting MenuItem's style so that it shows this panel instead of its
            // normal submenu item look.
            MenuItem menuItem = this.FindVisualParent<MenuItem>(true);
            if (menuItem != null)
            {
                menuItem.Style = _emptyTabSubMenuItemStyle;
            }
        }

        private void InitUI(IEnumerable<MenuSetting> itemsSource)
        {
            Root.Children.Clear();

            if (itemsSource == null)
            {
                return;
            }
            // Row 0 holds the top-level names, so the row count is the longest sub-menu list plus
            // one. Example: three settings with 2, 4 and no sub-settings give rows = 4 + 1 = 5 and
            // columns = 3. With no sub-settings at all, DefaultIfEmpty makes this 0 + 1 = 1.
            int rows = itemsSource.Where(x => x != null && x.SubMenuSettings != null)
                .Select(x => x.SubMenuSettings.Count()).DefaultIfEmpty(0).Max() + 1;
            int columns = itemsSource.Count();
            ArrangeRootGrid(rows, columns);
            SetLinks(itemsSource);
        }

        /// <summary>
        /// Every row is a fixed 30 units high, and every column is sized to fit its content.
        /// </summary>
        private void ArrangeRootGrid(int rows, int columns)
        {
            //Add rows
            for (int i = 0; i < rows; i++)
            {
                RowDefinition rowDefinition = new RowDefinition();
                rowDefinition.Height = new GridLength(30);
                Root.RowDefinitions.Add(rowDefinition);
            }
            //Add columns
            for (int i = 0; i < columns; i++)
            {
                ColumnDefinition columnDefinition = new ColumnDefinition();
                columnDefinition.Width = new GridLength(1, GridUnitType.Auto);
                Root.ColumnDefinitions.Add(columnDefinition);
                //Split rect
                if (i < columns - 1)
                {
                    Rectangle rect = new Rectangle();
                    rect.Style = _topSubMenuSplitRectStyle;
                    Grid.SetRowSpan(rect, rows);
                    Grid.SetRow(rect, 0);
                    Grid.SetColumn(rect, i);
                    rect.HorizontalAlignment = HorizontalAlignment.Right;
                    rect.Margin = new Thickness(0, 10, 0, 10);
                    Root.Children.Add(rect);
                }
            }
        }

        private void SetLinks(IEnumerable<MenuSetting> itemsSource)
        {
            // The list index becomes the grid column, so the order of the input decides the
            // left-to-right order of the menus.
            List<MenuSetting> mSettings = itemsSource.ToList();
            for (int i = 0; i < mSettings.Count; i++)
            {
                MenuSetting menuSetting = mSettings[i];
                StackPanel tbk = GetHyperlinkText(menuSetting);
                Grid.SetRow(tbk, 0);
                Grid.SetColumn(tbk, i);
                Root.Children.Add(tbk);
                if (menuSetting.SubMenuSettings != null && menuSetting.SubMenuSettings.Count() > 0)
                {
                    List<MenuSetting> subMenuSettings = menuSetting.SubMenuSettings.ToList();
                    for (int j = 0; j < subMenuSettings.Count; j++)
                    {
                        var subMenuSetting = subMenuSettings[j];
                        var subTbk = GetHyperlinkText(subMenuSetting);
                        // Sub-settings start at row 1 because row 0 is taken by the parent's own
                        // link.
                        Grid.SetRow(subTbk, j + 1);
                        Grid.SetColumn(subTbk, i);
                        Root.Children.Add(subTbk);
                    }
                }
            }
        }

        private StackPanel GetHyperlinkText(MenuSetting menuSetting)
        {
            TextBlock textBlock;
            // Settings with a blank or whitespace-only Url are shown as plain text that cannot be
            // clicked.
            if (string.IsNullOrWhiteSpace(menuSetting.Url))
            {
                textBlock = new TextBlock();
                textBlock.Text = menuSetting.Name;
                textBlock.Style = _topSubMenuTextStyle;
            }
            else
            {
                Hyperlink hyperlink = new Hyperlink();
                hyperlink.Click += new RoutedEventHandler(Hyperlink_Click);
                // Hyperlink_Click reads the MenuSetting back from this DataContext to pass to
                // LinkCommand.
                hyperlink.DataContext = menuSetting;
                hyperlink.Style = _topSubMenuLinkStyle;
                TextBlock hlTextBlock = new TextBlock();
                hlTextBlock.Text = menuSetting.Name;
                hyperlink.Inlines.Add(hlTextBlock);
                textBlock = new TextBlock(hyperlink);
            }
            var stackPanel = new StackPanel();
            stackPanel.Margin = new Thickness(20, 5, 20, 5);
            stackPanel.Orientation = Orientation.Horizontal;
            stackPanel.Children.Add(textBlock);
            // Status 1 adds the "new" icon and Status 2 adds the "hot" icon. Any other positive
            // value still adds the ContentControl, but leaves its template unset.
            if (menuSetting.Status > 0)
            {
                ContentControl cc = new ContentControl();
                cc.VerticalAlignment = VerticalAlignment.Center;
                cc.VerticalContentAlignment = VerticalAlignment.Center;
                cc.Margin = new Thickness(3, 0, 0, 0);
                if (menuSetting.Status == 1)
                {
                    cc.ContentTemplate = _newIconDataTemplate;
                } else if (menuSetting.Status == 2)
                {
                    cc.ContentTemplate = _hotIconDataTemplate;
                }
                stackPanel.Children.Add(cc);
            }

            return stackPanel;
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // The submenu is closed before the callbacks run, so any handler sees the menu already
            // shut.
            MenuItem menuItem = this.FindLogicalParent<MenuItem>(true);
            if (menuItem != null)
            {
                menuItem.IsSubmenuOpen = false;
            }

            if (LinkClick != null)
            {
                LinkClick(sender, e);
            }

            if (LinkCommand != null)
            {
                Hyperlink hyperlink = sender as Hyperlink;
                MenuSetting menuSetting = null;
                if (hyperlink != null)
                {
                    menuSetting = hyperlink.DataContext as MenuSetting;
                }
                LinkCommand.Execute(menuSetting);
            }
        }
    }
}

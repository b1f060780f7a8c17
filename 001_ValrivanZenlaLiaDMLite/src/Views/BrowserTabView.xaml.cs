/*
 * Hosts one browser tab per menu entry in ItemsControl_Tab, adding and removing hosts when
 * AddUITabMessage and RemoveUITabMessage arrive through the default messenger. Each host renders
 * its MenuSetting through the TabBrowerDataTemplate resource. The visible EnhancedCefBrowser
 * counts as the active tab for refresh and for Shift+F12 developer tools. While loaded, the view
 * listens to its parent window's key presses, and when its DataContext becomes null it cleans up
 * every browser and removes all hosts.
 */
using Valrivan.ZenlaLia.Controls;
using Valrivan.ZenlaLia.DM_Lite.Controls;
using Valrivan.ZenlaLia.DM_Lite.Models;
using Valrivan.ZenlaLia.DM_Lite.Models.DTO;
using Valrivan.ZenlaLia.DM_Lite.Models.Messages;
using Valrivan.ZenlaLia.DM_Lite.Services;
using Valrivan.ZenlaLia.DM_Lite.ViewModels;
using Valrivan.ZenlaLia.Utils.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using GalaSoft.MvvmLight.Messaging;

namespace Valrivan.ZenlaLia.DM_Lite.Views
{
    /// <summary>
    /// Interaction logic for BrowserTabView.xaml
    /// </summary>
    public partial class BrowserTabView : UserControl
    {
        private readonly DataTemplate _browserDataTemplate;

        public BrowserTabView()
        {
            InitializeComponent();
            // Null when the resource is missing or is not a DataTemplate; hosts would then get no
            // template.
            _browserDataTemplate = Resources["TabBrowerDataTemplate"] as DataTemplate;
            Messenger.Default.Register<AddUITabMessage>(this, HandleAddUITabMessage);
            Messenger.Default.Register<RemoveUITabMessage>(this, HandleRemoveUITabMessage);
            Loaded += BrowserTabView_Loaded;
            Unloaded +=BrowserTabView_Unloaded;
			DataContextChanged += BrowserTabView_DataContextChanged;
        }

        private void BrowserTabView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == null)
            {
                // Browsers are cleaned up before the hosts are cleared, because CleanUp finds them
                // by walking the visual tree.
                CleanUp();
                ItemsControl_Tab.Children.Clear();
            }
        }

        public void CleanUp()
        {
            var browsers = this.FindVisualChildren<EnhancedCefBrowser>();
            foreach (var browser in browsers)
            {
                browser.IsVisibleChanged -= EnhancedCefBrowser_IsVisibleChanged;
                browser.CleanUp();
            }
        }

        private void BrowserTabView_Unloaded(object sender, RoutedEventArgs e)
        {
            var parentWindow = Window.GetWindow(this);
            if (parentWindow != null)
            {
                // A new delegate for the same method and target compares equal, so this removes
                // the handler added in Loaded.
                parentWindow.KeyDown -= new KeyEventHandler(ParentWindow_KeyDown);
            }
        }

        private void BrowserTabView_Loaded(object sender, RoutedEventArgs e)
        {
            var parentWindow = Window.GetWindow(this);
            if (parentWindow != null)
            {
                parentWindow.KeyDown += new KeyEventHandler(ParentWindow_KeyDown);
            }

        }

        private void ParentWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // Shift must be the only modifier, so Ctrl+Shift+F12 does nothing.
            if (Keyboard.Modifiers == ModifierKeys.Shift && e.Key == Key.F12)
            {
                var browser = GetCurrentActivedBrowser();
                if (browser != null)
                {
                    browser.OpenDevTool();
                }
            }
        }

        public void RefreshCurrentTab()
        {
            var browser = GetCurrentActivedBrowser();
            if (browser != null)
            {
                browser.Refresh();
            }
        }

        private EnhancedCefBrowser GetCurrentActivedBrowser() 
        {
            // The first Visible browser in the visual tree counts as current; when none is visible
            // this returns null and callers do nothing.
            var browser = this.FindVisualChildren<EnhancedCefBrowser>().FirstOrDefault(x => x.Visibility == Visibility.Visible);
            return browser;
        }

        private void HandleAddUITabMessage(AddUITabMessage message)
        {
            var contentControl = CreateBrowserHost(message.MenuSetting);
            ItemsControl_Tab.Children.Add(contentControl);
        }

        private void HandleRemoveUITabMessage(RemoveUITabMessage message)
        {
            // Finds the host whose DataContext is the same reference as the message's MenuSetting,
            // which CreateBrowserHost stored there; a MenuSetting with no host is ignored. Every
            // child is expected to be a ContentControl.
            var contentControl = ItemsControl_Tab.Children.Cast<ContentControl>().FirstOrDefault(x => x.DataContext == message.MenuSetting);
            if (contentControl != null)
            {
                // The browser is looked up before its host is removed, while it is still in the
                // visual tree.
                var browser = contentControl.FindVisualChild<EnhancedCefBrowser>(true);
                ItemsControl_Tab.Children.Remove(contentControl);
                if (browser != null)
                {
                    browser.IsVisibleChanged -= EnhancedCefBrowser_IsVisibleChanged;
                    browser.CleanUp();
                }
            }
        }

        #region helpers
        private ContentControl CreateBrowserHost(MenuSetting menuSetting)
        {
            var host = new ContentControl()
            {
                Content = menuSetting,
                DataContext = menuSetting,
                ContentTemplate = _browserDataTemplate
            };
            return host;
        }

        private void EnhancedCefBrowser_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var browser = sender as EnhancedCefBrowser;
            if (browser != null)
            {
                // e.NewValue is boxed, and comparing it with true gives false for anything but a
                // boxed true; the page is then told whether its tab is now active.
                var isVisible = true.Equals(e.NewValue);
                var jsScript = JsFuncGeneratorService.Instance.GetSetTabActive(isVisible);
                browser.ExecuteJavaScript(jsScript);
            }
        }
        #endregion
    }
}

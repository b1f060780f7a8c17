/*
 * Presents items as a tab strip: a ListBox that wraps each item in a TabMenuItem, keeps the
 * selected tab in step with the items view's current item, and scrolls a newly selected tab into
 * view. When the template is applied it finds the inner ScrollViewer, forwards its ScrollChanged
 * event, and routes the scroll helpers through it, each doing nothing or returning 0 until that
 * viewer exists. On the first Unloaded it detaches FluidMoveBehavior instances from the template's
 * tabs presenter and removes that presenter from the behavior's static tag dictionary by
 * reflection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Valrivan.ZenlaLia.Controls.Helpers;
using Microsoft.Expression.Interactivity.Layout;
using Valrivan.ZenlaLia.Controls;

namespace Valrivan.ZenlaLia.Controls
{
    public class TabMenuPanel : ListBox
    {
        /// <summary>
        /// Raised with this panel as sender whenever the template's ScrollViewer reports a scroll
        /// change; the original event args are passed through unchanged.
        /// </summary>
        public event EventHandler<ScrollChangedEventArgs> ScrollChanged;

        /// <summary>
        /// Holds the ScrollViewer found in the applied template; it stays null until
        /// OnApplyTemplate finds one, and only this class sets it.
        /// </summary>
        public static readonly DependencyProperty HostScrollViewerProperty =
                   DependencyProperty.Register("HostScrollViewer", typeof(ScrollViewer), typeof(TabMenuPanel));

        public ScrollViewer HostScrollViewer
        {
            get { return (ScrollViewer)GetValue(HostScrollViewerProperty); }
            private set { SetValue(HostScrollViewerProperty, value); }
        }

        static TabMenuPanel()
        {
            // Makes the control look up its default style by the TabMenuPanel type key rather than
            // the ListBox one.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TabMenuPanel), new FrameworkPropertyMetadata(typeof(TabMenuPanel)));
        }

        public TabMenuPanel()
            : base()
        {
            // Required so that the MoveCurrent calls in OnItemsChanged change the selection;
            // without it, moving the view's current item would leave SelectedItem alone.
            this.IsSynchronizedWithCurrentItem = true;
            this.Unloaded += this.TabMenuPanel_Unloaded;
        }

        void TabMenuPanel_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first makes the cleanup run once per instance; a later reload and
            // unload will not repeat it.
            this.Unloaded -= TabMenuPanel_Unloaded;
            this.DetachFluidMoveBehavior(this.itemsPresenter_Tabs);
        }

        /// <summary>
        /// Runs after the Items collection has changed, so on Remove the count already excludes the
        /// removed item.
        /// </summary>
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            IList newItems = e.NewItems;
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Remove:

                    int oldStartingIndex = e.OldStartingIndex;
                    int totalCount = this.Items.Count;

                    // When removal cleared the selection, pick a neighbour: with five tabs,
                    // removing index 1 leaves 4 and 1 < 3 moves next; removing index 3 or 4 fails
                    // the test and moves previous.
                    if (this.SelectedIndex == -1 && oldStartingIndex < totalCount - 1)
                    {
                        this.Items.MoveCurrentToNext();
                    }
                    else if (this.SelectedIndex == -1)
                    {
                        this.Items.MoveCurrentToPrevious();
                    }
                    base.OnItemsChanged(e);
                    break;

                case NotifyCollectionChangedAction.Add:
                    // Makes the first added item current, and so selected; the scan takes the
                    // first entry in Items whose Equals matches it, which is the new item unless
                    // an equal one comes earlier.
                    if (newItems != null && newItems.Count > 0 && this.Items.Count > 0)
                    {
                        object model = newItems[0];
                        foreach (object item in this.Items)
                        {
                            if (item.Equals(model))
                            {
                                this.Items.MoveCurrentTo(item);
                                // base.OnItemsChanged still runs for every add, below.
                                break;
                            }
                        }
                    }

                    base.OnItemsChanged(e);
                    break;

                default:
                    base.OnItemsChanged(e);
                    break;
            }
        }     

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);

            // Nothing to scroll to when the change only removed items.
            if (e.AddedItems == null || e.AddedItems.Count == 0)
            {
                return;
            }
                // Deferred at Background priority so the newly selected item's container can be
                // generated and laid out before ScrollIntoView runs; any exception it throws is
                // swallowed.
                this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            ScrollIntoView(e.AddedItems[0]);
                        }
                        catch
                        {
                        }                       
                    }), System.Windows.Threading.DispatcherPriority.Background, null);
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            // Each item is hosted in a TabMenuItem rather than a ListBoxItem.
            TabMenuItem item = new TabMenuItem();
            return item;
        }


        #region Scroll

        ItemsPresenter itemsPresenter_Tabs;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Null if the template has no element named ItemsPresenter_Tabs or it is not an
            // ItemsPresenter; the Unloaded cleanup then does nothing.
            this.itemsPresenter_Tabs = this.GetTemplateChild("ItemsPresenter_Tabs") as ItemsPresenter;
            this.HostScrollViewer = FindElementHelper.FindVisualChild<ScrollViewer>(this, true);

            if (this.HostScrollViewer != null)
            {
                // Each template application that finds a viewer adds a handler here; the handler
                // only re-raises the event from this panel.
                this.HostScrollViewer.ScrollChanged += new ScrollChangedEventHandler(HostScrollViewer_ScrollChanged);
            }
        }

        void HostScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (this.ScrollChanged != null)
            {
                this.ScrollChanged(this, e);
            }
        }

        public void ScrollToBottom()
        {
            if (this.HostScrollViewer != null)
            {
                this.HostScrollViewer.ScrollToBottom();
            }
        }

        public void ScrollToEnd()
        {
            if (this.HostScrollViewer != null)
            {
                this.HostScrollViewer.ScrollToEnd();
            }
        }

        public void ScrollToHorizontalOffset(double offset)
        {
            if (this.HostScrollViewer != null)
            {
                this.HostScrollViewer.ScrollToHorizontalOffset(offset);
            }
        }

        public void ScrollToLeft(double radio)
        {
            if (this.HostScrollViewer != null)
            {
                // Moves left by radio units, clamped at zero: offset 30 with radio 50 gives -20,
                // so 0 is used.
                var hOffset = this.HostScrollViewer.HorizontalOffset - radio;
                ScrollToHorizontalOffset(hOffset <= 0 ? 0 : hOffset);
            }
        }

        public void ScrollToRight(double radio)
        {
            if (this.HostScrollViewer != null)
            {
                // Adds radio to the current offset with no upper clamp here; the ScrollViewer
                // receives the raw sum.
                var hOffset = this.HostScrollViewer.HorizontalOffset + radio;
                ScrollToHorizontalOffset(hOffset);
            }
        }

        public void ScrollToLeftEnd()
        {
            if (this.HostScrollViewer != null)
            {
                this.HostScrollViewer.ScrollToLeftEnd();
            }
        }

        public void ScrollToRightEnd()
        {
            if (this.HostScrollViewer != null)
            {
                this.HostScrollViewer.ScrollToRightEnd();
            }
        }

        public void ScrollToTop()
        {
            if (this.HostScrollViewer != null)
            {
                this.HostScrollViewer.ScrollToTop();
            }
        }

        public void ScrollToVerticalOffset(double offset)
        {
            if (this.HostScrollViewer != null)
            {
                this.HostScrollViewer.ScrollToVerticalOffset(offset);
            }
        }

        public void ScrollToHome()
        {
            if (this.HostScrollViewer != null)
            {
                this.HostScrollViewer.ScrollToHome();
            }
        }

        /// <summary>
        /// Returns 0 before a ScrollViewer is found, the same value a viewer with nothing to scroll
        /// would give.
        /// </summary>
        public double GetScrollableHeight()
        {
            if (this.HostScrollViewer != null)
            {
                return this.HostScrollViewer.ScrollableHeight;
            }
            return 0;
        }

        public double GetScrollableWidth()
        {
            if (this.HostScrollViewer != null)
            {
                return this.HostScrollViewer.ScrollableWidth;
            }
            return 0;
        }

        public double GetVerticalOffset()
        {
            if (this.HostScrollViewer != null)
            {
                return this.HostScrollViewer.VerticalOffset;
            }
            return 0;
        }

        public double GetHorizontalOffset()
        {
            if (this.HostScrollViewer != null)
            {
                return this.HostScrollViewer.HorizontalOffset;
            }
            return 0;
        }

        #endregion

        /// <summary>
        /// 解除附加的 Behavior，防止再UI 中查找及使用
        /// </summary>
        /// <param name="depObj"></param>
        private void DetachFluidMoveBehavior(DependencyObject depObj)
        {
            // A null presenter, as when the template lacks it, skips all work.
            if (depObj != null)
            {
                foreach (var behavior in System.Windows.Interactivity.Interaction.GetBehaviors(depObj).OfType<FluidMoveBehavior>())
                {
                    behavior.IsActive = false;
                    behavior.Detach();
                    // TagDictionary is a non-public static field of FluidMoveBehaviorBase, read by
                    // reflection; if it cannot be found, the remaining cleanup for this behavior
                    // is skipped.
                    var fieldInfo = typeof(FluidMoveBehaviorBase).GetField("TagDictionary", BindingFlags.NonPublic | BindingFlags.Static);
                    if (fieldInfo != null)
                    {
                        // For a static field the instance argument is ignored, so this returns the
                        // shared dictionary.
                        var tagDictObject = fieldInfo.GetValue(behavior);                     

                        var containsKeyMethodInfo = fieldInfo.FieldType.GetMethod("ContainsKey");

                        if (containsKeyMethodInfo != null)
                        {
                            // ContainsKey and Remove are looked up by name on the field's declared
                            // type and invoked with the presenter as key, dropping its entry if
                            // present; a missing method skips that step.
                            bool containsKey = (bool)containsKeyMethodInfo.Invoke(tagDictObject, new object[] { depObj });
                            if (containsKey)
                            {
                                var removeMethodInfo = fieldInfo.FieldType.GetMethod("Remove");
                                if (removeMethodInfo != null)
                                {
                                    removeMethodInfo.Invoke(tagDictObject, new object[] { depObj });
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}

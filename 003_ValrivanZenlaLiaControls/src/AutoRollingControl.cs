/*
 * Shows one item of a bound collection at a time and periodically slides the neighbouring item in,
 * like a vertical ticker. Setting ItemsSource copies the items into a private list and rebuilds
 * the display. The timer, the Loaded handler and the two template buttons all go through Roll,
 * which fetches or creates a ContentControl for the current and neighbouring item, animates their
 * TranslateTransform.Y and advances currentIndex. Created controls are cached in controlDict,
 * keyed by wrap count and index, and trimmed after every roll; nothing rolls until the control is
 * loaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Valrivan.ZenlaLia.Controls
{
    public class AutoRollingControl : Control
    {
        /// <summary>
        /// The callback fires only when a different collection is assigned, not when the contents
        /// of the same collection change; each assignment resets the index and rebuilds every
        /// message control.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(AutoRollingControl), new PropertyMetadata(new PropertyChangedCallback(ItemsSource_PropertyChangedCallback)));

        /// <summary>
        ///     获取或设置用于呈现每一行数据的DataTemplate
        /// </summary>
        public static readonly DependencyProperty ContentTemplateProperty =
            DependencyProperty.Register("ContentTemplate", typeof(DataTemplate), typeof(AutoRollingControl), null);

        /// <summary>
        /// 设置滚动行为的持续时间
        /// </summary>
        public static readonly DependencyProperty RollAnimationDurationProperty =
            DependencyProperty.Register("RollAnimationDuration", typeof(TimeSpan), typeof(AutoRollingControl), new PropertyMetadata(TimeSpan.FromMilliseconds(500)));

        /// <summary>
        /// 设置滚动的间隔时间
        /// </summary>
        public static readonly DependencyProperty RollIntervalProperty =
            DependencyProperty.Register("RollInterval", typeof(TimeSpan), typeof(AutoRollingControl), new PropertyMetadata(TimeSpan.FromMilliseconds(5000), (d, e) => ((AutoRollingControl)d).autoRollingTimer.Interval = (TimeSpan)e.NewValue));

        /// <summary>
        /// 获取或者设置鼠标移动到控件内容时是否停止滚动
        /// </summary>
        public static readonly DependencyProperty isHoverStopRollingProperty =
            DependencyProperty.Register("isHoverStopRolling", typeof(bool), typeof(AutoRollingControl), new PropertyMetadata(true));

        /// <summary>
        /// 获取或设置内容展示的边框弧度
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(AutoRollingControl), new PropertyMetadata(new CornerRadius(3)));

        /// <summary>
        ///     获取或设置包含这些控件项的集合。这是一个依赖项属性。
        /// </summary>
        public IEnumerable ItemsSource
        {
            get
            {
                return (IEnumerable)this.GetValue(ItemsSourceProperty);
            }
            set
            {
                this.SetValue(ItemsSourceProperty, value);
            }
        }
        /// <summary>
        /// 获取或设置用于呈现每一行数据的DataTemplate
        /// </summary>
        public DataTemplate ContentTemplate
        {
            get { return (DataTemplate)GetValue(ContentTemplateProperty); }
            set { SetValue(ContentTemplateProperty, value); }
        }
        /// <summary>
        /// 获取设置滚动行为的持续时间
        /// </summary>
        public TimeSpan RollAnimationDuration
        {
            get { return (TimeSpan)GetValue(RollAnimationDurationProperty); }
            set { SetValue(RollAnimationDurationProperty, value); }
        }
        /// <summary>
        /// 获取或设置滚动的间隔时间
        /// </summary>
        public TimeSpan RollInterval
        {
            get { return (TimeSpan)GetValue(RollIntervalProperty); }
            set { SetValue(RollIntervalProperty, value); }
        }
        /// <summary>
        /// 获取或者设置鼠标移动到控件内容时是否停止滚动
        /// </summary>
        public bool isHoverStopRolling
        {
            get { return (bool)GetValue(isHoverStopRollingProperty); }
            set { SetValue(isHoverStopRollingProperty, value); }
        }
        /// <summary>
        /// 获取或设置内容展示的边框弧度
        /// </summary>
        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        /// <summary>
        /// Overriding the default style key makes the control take its template from a style keyed
        /// to AutoRollingControl; that template must provide Grid_Messsage, Button_Up and
        /// Button_Down.
        /// </summary>
        static AutoRollingControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AutoRollingControl), new FrameworkPropertyMetadata(typeof(AutoRollingControl)));
        }

        /// <summary>
        /// 数值的反转 8 为 -8
        /// </summary>
        private readonly Converters.RerverseDoubleConverter rerverseDoubleConverter = new Converters.RerverseDoubleConverter();
        /// <summary>
        /// 增加3个高度
        /// </summary>
        private readonly DoubleAddParamConverter doubleAddParamConverter = new DoubleAddParamConverter();
        /// <summary>
        /// 反转并增加3个高度
        /// </summary>
        private readonly RerverseDoubleAddParamConverter rerverseDoubleAddParamConverter = new RerverseDoubleAddParamConverter();
        /// <summary>
        /// 计时器
        /// </summary>
        private readonly DispatcherTimer autoRollingTimer = new DispatcherTimer();
        /// <summary>
        /// 数据源。
        /// </summary>
        private IList messages = new List<object>();

        /// <summary>
        /// Holds one message control per (wrap count, index) pair, so rolling back reuses the
        /// control that just left instead of creating a second one; RemoveUselessControls trims it.
        /// </summary>
        private readonly Dictionary<RollWithIndex, ContentControl> controlDict = new Dictionary<RollWithIndex, ContentControl>();
        /// <summary>
        /// 正常情况下--每次移除的控件数量
        /// </summary>
        private int reomveCount = 10;
        /// <summary>
        /// 缓存控件数量
        /// </summary>
        private int cacheControlCount = 30;
        /// <summary>
        /// 高度
        /// </summary>
        private readonly Binding heightBinding;
        /// <summary>
        /// 高度并且增加3
        /// </summary>
        private readonly Binding heightOffSet3Binding;
        /// <summary>
        /// 反转并且增加3
        /// </summary>
        private readonly Binding rerverseHeightOffSet3Binding;

        Grid Grid_Messsage;
        Button Button_Up;
        Button Button_Down;
        /// <summary>
        /// 滚动当前位置
        /// </summary>
        private int currentIndex = 0;

        /// <summary>
        /// Wrap counter: it rises by one each time an upward roll passes the last item and falls by
        /// one each time a downward roll passes the first, so the same index on a new pass gets its
        /// own cache key.
        /// </summary>
        private int rollCount = 0;
        #region 构造函数

        public AutoRollingControl()
        {

            heightBinding = new Binding()
            {
                Source = this,
                Path = new PropertyPath("ActualHeight")
            };



            rerverseHeightOffSet3Binding = new Binding()
            {
                Source = this,
                Path = new PropertyPath("ActualHeight"),
                Converter = rerverseDoubleConverter
            };

            // Gives the starting Y of a newly created Next control, and the exit target of the
            // outgoing item on a downward roll.
            heightOffSet3Binding = new Binding()
            {
                Source = this,
                Path = new PropertyPath("ActualHeight"),
                Converter = doubleAddParamConverter,
                ConverterParameter = 3d
            };

            // Counterpart for the other direction: it gives the starting Y of Previous controls
            // and the exit target of the outgoing item on an upward roll.
            rerverseHeightOffSet3Binding = new Binding()
            {
                Source = this,
                Path = new PropertyPath("ActualHeight"),
                Converter = rerverseDoubleAddParamConverter,
                ConverterParameter = 3d
            };

            // The default here; a RollInterval set later reaches the timer through its callback.
            autoRollingTimer.Interval = RollInterval;
            autoRollingTimer.Tick += autoRollingTimer_Tick;

            this.Loaded += AutoRollingControl_Loaded;
            // Loaded starts it again.
            this.Unloaded += (s, e) => autoRollingTimer.Stop();
        }

        /// <summary>
        /// Rolls once at once, so on load item 0 slides out and item 1 slides in; with a single
        /// item, a new control for item 0 replaces the old one.
        /// </summary>
        void AutoRollingControl_Loaded(object sender, RoutedEventArgs e)
        {
            RollUp();
            autoRollingTimer.Start();
        }

        #endregion

        #region 事件

        void autoRollingTimer_Tick(object sender, EventArgs e)
        {
            // While the pointer is over the control and hover-stop is on, the tick is skipped but
            // the timer keeps running, so rolling resumes on the first tick after the pointer
            // leaves.
            var flag = isHoverStopRolling && IsMouseOver;
            if (!flag)
            {
                RollUp();
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            Grid_Messsage = GetTemplateChild("Grid_Messsage") as Grid;

            Button_Up = GetTemplateChild("Button_Up") as Button;
            Button_Down = GetTemplateChild("Button_Down") as Button;

            // Handlers are attached without a null check, so the template must contain both
            // buttons.
            Button_Up.Click += Button_Up_Click;
            Button_Down.Click += Button_Down_Click;
        }

        void Button_Up_Click(object sender, RoutedEventArgs e)
        {
            // Restarting the timer first leaves a full RollInterval after a manual roll before the
            // next automatic one.
            ResetTimer();
            RollUp();
        }

        void Button_Down_Click(object sender, RoutedEventArgs e)
        {
            ResetTimer();
            RollDown();
        }

        private static void ItemsSource_PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (AutoRollingControl)d;
            control.ResetMessages(e.NewValue as IEnumerable);
            control.ResetUI();
        }

        #endregion

        #region Messages管理

        private void ResetMessages(IEnumerable newSource)
        {
            currentIndex = 0;

            // Copies the source into a snapshot list, so items later added to or removed from the
            // original collection are not seen until ItemsSource is set again.
            messages = newSource == null ? new List<object>() : new List<object>(newSource.Cast<object>());

        }

        private object GetListItem(IList list, int index)
        {
            object obj = null;

            // An index at or past the end gives null, and Roll treats a null item, including a
            // null element in the list, as nothing to show.
            if (index < list.Count)
            {
                obj = list[index];

            }
            return obj;

        }

        #endregion

        #region 控件控制
        #region UI
        private void ResetUI()
        {
            // Old controls are dropped together with their keys, and the rebuilt view starts from
            // item 0 of the new list; rollCount is not reset, which only shifts the key values.
            controlDict.Clear();
            if (Grid_Messsage != null)
            {
                Grid_Messsage.Children.Clear();
            }
            // Does nothing until the control is loaded; Loaded then performs the first roll.
            RollUp();
        }
        #endregion

        #region Roll Action
        private void ResetTimer()
        {
            autoRollingTimer.Stop();
            autoRollingTimer.Start();
        }

        private void RollUp()
        {
            Roll(RollDirection.Up);
        }

        private void RollDown()
        {

            Roll(RollDirection.Down);
        }

        private void Roll(RollDirection direction)
        {
            // Rolls are ignored until the control is loaded, including any triggered when
            // ItemsSource is set in XAML.
            if (IsLoaded == false)
            {
                return;
            }
            var current = GetListItem(messages, currentIndex);
            // An empty list gives null here, so nothing is shown and only the cache trim runs.
            if (current != null)
            {
                // If this item is already shown, its cached control comes back at whatever
                // position its last animation left it; the Current type only affects a newly
                // created control, which starts at Y 0.
                var currentControl = GetDisplayControl(rollCount, currentIndex, RollMessageType.Current);
                currentControl.Content = current;
                var nextIndex = 999999;
                RollMessageType flag = RollMessageType.Current;
                Binding binding = null;
                #region 根据滚动方式计算数据
                switch (direction)
                {
                    case RollDirection.Up:
                        // Wraps to the first item: with three items at index 2, nextIndex becomes
                        // 0 and rollCount rises, so the wrapped item gets a new key and a new
                        // control instead of reusing the one that left on the previous pass.
                        if (currentIndex == messages.Count - 1)
                        {
                            nextIndex = 0;
                            rollCount += 1;

                        }
                        else
                        {
                            nextIndex = currentIndex + 1;

                        }
                        flag = RollMessageType.Next;
                        binding = rerverseHeightOffSet3Binding;
                        break;
                    case RollDirection.Down:
                        // Mirror case: at index 0 of three items, nextIndex becomes 2 and
                        // rollCount drops by one.
                        if (currentIndex == 0)
                        {
                            nextIndex = messages.Count - 1;
                            rollCount -= 1;
                        }
                        else
                        {
                            nextIndex = currentIndex - 1;
                        }
                        flag = RollMessageType.Previous;
                        binding = heightOffSet3Binding;
                        break;
                }
                #endregion
                var next = GetListItem(messages, nextIndex);
                if (next != null)
                {
                    // On a downward roll right after an upward one, this finds the control that
                    // just left, and the animation below brings it back from where it stopped.
                    var nextControl = GetDisplayControl(rollCount, nextIndex, flag);
                    nextControl.Content = next;

                    var toTopAnimation = new DoubleAnimation
                    {
                        Duration = RollAnimationDuration,
                        To = 0d
                    };
                    var fromBottom = new DoubleAnimation
                    {
                        Duration = RollAnimationDuration
                    };
                    BindingOperations.SetBinding(fromBottom, DoubleAnimation.ToProperty, binding);
                    // Starting a new animation on Y replaces any that is still running, from its
                    // current animated value, so quick clicks do not jump; the held end value then
                    // overrides the transform's own binding.
                    currentControl.RenderTransform.BeginAnimation(TranslateTransform.YProperty, fromBottom);
                    nextControl.RenderTransform.BeginAnimation(TranslateTransform.YProperty, toTopAnimation);
                    // Advanced only when the neighbouring item exists, so a null neighbour leaves
                    // the view where it is.
                    currentIndex = nextIndex;
                }
            }
            // Trims the cache after every call, even when nothing rolled.
            RemoveUselessControls(direction);
        }

        private RollWithIndex GetUnqiueKey(int rollCount, int index)
        {
            return new RollWithIndex(rollCount, index);
        }

        /// <summary>
        /// 获取展示控件。如果控件已经存在,返回此控件；如果控件不存在则创建并添加到容器中。
        /// </summary>
        /// <param name="rollCount"></param>
        /// <param name="index"></param>
        /// <param name="flag">控件类型：新的控件、当前控件或旧的控件</param>
        /// <returns></returns>
        private ContentControl GetDisplayControl(int rollCount, int index, RollMessageType flag)
        {
            ContentControl result = null;
            var key = GetUnqiueKey(rollCount, index);
            if (controlDict.ContainsKey(key))
            {
                result = controlDict[key];
            }
            else
            {
                result = CreateNewMessageControl(flag);
                controlDict.Add(key, result);
                Grid_Messsage.Children.Add(result);
            }

            return result;
        }

        /// <summary>
        /// 移除无用的控件
        /// </summary>
        private void RemoveUselessControls(RollDirection direction)
        {
            if (controlDict.Count > cacheControlCount)
            {
                IEnumerable<KeyValuePair<RollWithIndex, ContentControl>> needRemoveUselessControls = null;
                switch (direction)
                {
                    case RollDirection.Up:
                        // Upward rolling leaves the lowest keys behind, so the ten smallest (Roll,
                        // Index) pairs go; with 31 cached controls, 21 remain.
                        needRemoveUselessControls = controlDict.OrderBy(x => x.Key.Roll).ThenBy(x => x.Key.Index).Take(reomveCount).ToList();
                        break;
                    case RollDirection.Down:
                        // Downward rolling leaves the highest keys behind: with 31 controls this
                        // skips 21 and takes the last ten.
                        needRemoveUselessControls = controlDict.OrderBy(x => x.Key.Roll).ThenBy(x => x.Key.Index).Skip(Math.Max(0, controlDict.Count) - reomveCount).Take(reomveCount).ToList();
                        break;
                }

                // ToList above builds the selection first, so this loop can remove from
                // controlDict without changing the dictionary it is enumerating.
                foreach (var item in needRemoveUselessControls)
                {
                    controlDict.Remove(item.Key);
                    // Each removal also takes the control out of the grid, keeping the visual
                    // children in step with the dictionary.
                    Grid_Messsage.Children.Remove(item.Value);
                }
            }
        }

        /// <summary>
        /// 创建一个滚动的Message项
        /// </summary>
        /// <returns></returns>
        private ContentControl CreateNewMessageControl(RollMessageType flag)
        {
            ContentControl contentControl = new ContentControl();
            // Height follows the whole control's ActualHeight, so every item is exactly one
            // viewport tall.
            contentControl.SetBinding(HeightProperty, heightBinding);
            // The template is copied at creation, so a later ContentTemplate change affects only
            // controls created afterwards.
            contentControl.ContentTemplate = this.ContentTemplate;
            TranslateTransform transform = new TranslateTransform();
            // Next controls start at the heightOffSet3Binding offset and Previous controls at the
            // reversed one, ready to slide to 0; a Current control stays at Y 0.
            switch (flag)
            {
                case RollMessageType.Next:
                    BindingOperations.SetBinding(transform, TranslateTransform.YProperty, heightOffSet3Binding);
                    break;
                case RollMessageType.Previous:
                    BindingOperations.SetBinding(transform, TranslateTransform.YProperty, rerverseHeightOffSet3Binding);
                    break;
                default:
                    break;
            }
            contentControl.RenderTransform = transform;

            return contentControl;
        }
        #endregion
        #endregion
    }
}

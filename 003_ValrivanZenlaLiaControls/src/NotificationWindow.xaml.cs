/*
 * A banner user control shows a title and message and hides itself after a delay. Its
 * NotificationVisibility dependency property drives this: when the value changes from Collapsed to
 * Visible, a new dispatcher timer collapses the banner again after ShowDuration seconds. The close
 * button and the timer both hide the banner by setting that same property. Title, Message and
 * NotificationBackground are plain dependency properties exposed for binding.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace Valrivan.ZenlaLia.Controls
{
    public partial class NotificationWindow : UserControl
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(NotificationWindow), new PropertyMetadata(null));

        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register("Message", typeof(string), typeof(NotificationWindow), new PropertyMetadata(null));

        /// <summary>
        /// Starts Collapsed. Only a change from Collapsed to Visible arms the auto-hide, so a
        /// change from Hidden to Visible starts no timer.
        /// </summary>
        public static readonly DependencyProperty NotificationVisibilityProperty =
            DependencyProperty.Register("NotificationVisibility", typeof(Visibility), typeof(NotificationWindow), new PropertyMetadata(Visibility.Collapsed, VisibilityChanged));

        /// <summary>
        /// Seconds to stay visible, 3 by default. Zero or a negative value skips the timer, so the
        /// banner stays until it is closed.
        /// </summary>
        public static readonly DependencyProperty ShowDurationProperty =
            DependencyProperty.Register("ShowDuration", typeof(double), typeof(NotificationWindow), new PropertyMetadata((double)3));

        public static readonly DependencyProperty NotificationBackgroundProperty =
            DependencyProperty.Register("NotificationBackground", typeof(Brush), typeof(NotificationWindow), new PropertyMetadata(Brushes.Transparent));

        public NotificationWindow()
        {
            InitializeComponent();
        }

        void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Collapses the banner through NotificationVisibility, so showing it again arms the
            // timer.
            NotificationVisibility = Visibility.Collapsed;
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        public Visibility NotificationVisibility
        {
            get { return (Visibility)GetValue(NotificationVisibilityProperty); }
            set { SetValue(NotificationVisibilityProperty, value); }
        }

        private static void VisibilityChanged(DependencyObject d,DependencyPropertyChangedEventArgs e)
        {
            if ((Visibility)e.NewValue == Visibility.Visible && (Visibility)e.OldValue == Visibility.Collapsed)
            {
                NotificationWindow obj = d as NotificationWindow;
                // The cast yields null for any object that is not a NotificationWindow, and then
                // no timer is made.
                if (obj != null && obj.ShowDuration > 0)
                {
                    // Each qualifying show gets its own timer. For example, ShowDuration 2.5 gives
                    // a 2.5-second interval.
                    DispatcherTimer timer = new DispatcherTimer();
                    timer.Interval = TimeSpan.FromSeconds(obj.ShowDuration);
                    EventHandler handler = null;
                    // The lambda is stored in handler as it is subscribed, so it can remove
                    // itself. On the first tick it collapses the banner, stops the timer and
                    // unsubscribes, so it fires only once.
                    timer.Tick += (EventHandler)(handler = (param0, param1) =>
                    {
                        obj.NotificationVisibility = Visibility.Collapsed;
                        timer.Stop();
                        timer.Tick -= handler;
                    });
                    timer.Start();
                }
            }
        }

        public double ShowDuration
        {
            get { return (double)GetValue(ShowDurationProperty); }
            set { SetValue(ShowDurationProperty, value); }
        }

        public Brush NotificationBackground
        {
            get { return (Brush)GetValue(NotificationBackgroundProperty); }
            set { SetValue(NotificationBackgroundProperty, value); }
        }
    }
}

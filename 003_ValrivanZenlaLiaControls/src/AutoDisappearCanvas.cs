/*
 * Fades the canvas in when IsDisplay becomes true and fades it out again once the During span
 * passes or IsDisplay is set false. The two visual states behind the fade are built in code by
 * RegisterStates during construction rather than in XAML, and the IsDisplay callback switches
 * between them by name. A single DispatcherTimer is restarted on every show and ends the display
 * by setting IsDisplay back to false, which runs through the same callback into the hidden state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.Expression.Interactivity.Core;

namespace Valrivan.ZenlaLia.Controls
{
    public class AutoDisappearCanvas : Canvas
    {

        #region Dependency properties

        /// <summary>
        /// With the value TimeSpan.FromSeconds(5.0) as its starting default value, this DependencyProperty helps the AutoDisappearCanvas control automatically display and hide with chosen state. 
        /// </summary>
        public static readonly DependencyProperty DuringProperty =
            DependencyProperty.Register("During", typeof(TimeSpan), typeof(AutoDisappearCanvas), new PropertyMetadata(TimeSpan.FromSeconds(5.0), DuringPropertyChanged));

        /// <summary>
        /// With the value false as its starting default value, this DependencyProperty guides the Canvas control to display or hide with chosen state.
        /// </summary>
        public static readonly DependencyProperty IsDisplayProperty =
            DependencyProperty.Register("IsDisplay", typeof(bool), typeof(AutoDisappearCanvas), new PropertyMetadata(false, IsDisplayPropertyChanged));

        #endregion


        #region Events

        /// <summary>
        /// Runs only when the value actually changes, so setting IsDisplay to true while it is
        /// already true neither replays the fade nor restarts the countdown.
        /// </summary>
        private static void IsDisplayPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is AutoDisappearCanvas)
            {
                var d1 = (AutoDisappearCanvas) d;
                if (true.Equals(e.NewValue))
                {
                    // GoToElementState is used because RegisterStates attaches the states to the
                    // canvas itself, not to a control template; the state names must match the
                    // ones given there.
                    VisualStateManager.GoToElementState(d1,"canvasShown", true);
                    // Stop before Start restarts the countdown from zero, so the canvas stays
                    // visible for the full During span after each show.
                    d1._timer.Stop();
                    d1._timer.Start();
                }
                else
                {
                    VisualStateManager.GoToElementState(d1, "canvasHidden", true);
                }
            }
        }

        /// <summary>
        /// Shared by both property callbacks and Timer_Tick; its interval follows During.
        /// </summary>
        private readonly DispatcherTimer _timer = new DispatcherTimer();

        public AutoDisappearCanvas()
        {
            // Starts fully transparent to agree with the false default of IsDisplay, since no
            // state change has run yet.
            Opacity = 0.0;
            // Read here because the During callback does not fire for the default value; later
            // changes reach the timer through DuringPropertyChanged.
            _timer.Interval = During;
            _timer.Tick += Timer_Tick;

            RegisterStates();
        }

        /// <summary>
        /// Hiding through the property rather than the state plays the fade through the callback
        /// and keeps IsDisplay in step; stopping makes each show a one-shot countdown.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            IsDisplay = false;
            _timer.Stop();
        }

        private static void DuringPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is AutoDisappearCanvas)
            {
                var d1 = (AutoDisappearCanvas) d;
                if (e.NewValue != null)
                {
                    var during = (TimeSpan) e.NewValue;
                    d1._timer.Interval = during;
                }
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets chosen span of time for the Canvas display and hide.
        /// </summary>
        public TimeSpan During
        {
            get
            {
                return (TimeSpan) GetValue(DuringProperty);
            }
            set
            {
                SetValue(DuringProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicate whether the Canvas display or not.
        /// </summary>
        public bool IsDisplay
        {
            get
            {
                return (bool) GetValue(IsDisplayProperty);
            }
            set
            {
                SetValue(IsDisplayProperty, value);
            }
        }

        #endregion

        #region Functions

        private void RegisterStates()
        {
            var groups = VisualStateManager.GetVisualStateGroups(this);
            var root = new VisualStateGroup();
            ExtendedVisualStateManager.SetUseFluidLayout(root, true);
            // The group has no per-state transitions, so this default transition gives every
            // switch between the two states a half-second generated animation of Opacity.
            var trans = new VisualTransition()
                            {
                                GeneratedDuration = new Duration(TimeSpan.FromSeconds(0.5))
                            };
            root.Transitions.Add(trans);
            groups.Add(root);

            var canvasShown = new VisualState()
                               {
                                   Name = "canvasShown",
                               };
            var storyboard1 = new Storyboard();
            var canvasShownOpacity = new DoubleAnimationUsingKeyFrames();
            // The shown state holds Opacity at 1.0; the fade up to it comes from the group's
            // half-second transition.
            var easingDoubleKeyFrame2 = new EasingDoubleKeyFrame
                                  {
                                      Value = 1.0,
                                  };
            canvasShownOpacity.KeyFrames.Add(easingDoubleKeyFrame2);
            Storyboard.SetTargetProperty(canvasShownOpacity, new PropertyPath(OpacityProperty));
            // Targeting this object directly lets the storyboard run without a name lookup.
            Storyboard.SetTarget(canvasShownOpacity, this);


            storyboard1.Children.Add(canvasShownOpacity);
            canvasShown.Storyboard = storyboard1;

            var canvasHidden = new VisualState()
            {
                Name = "canvasHidden",
            };
            var storyboard2 = new Storyboard();
            var canvasHiddenOpacity = new DoubleAnimationUsingKeyFrames();
            var easingDoubleKeyFrame1 = new EasingDoubleKeyFrame()
            {
                Value = 0
            };
            // Mirror of the shown state, holding Opacity at 0 once the canvas is hidden.
            canvasHiddenOpacity.KeyFrames.Add(easingDoubleKeyFrame1);
            Storyboard.SetTargetProperty(canvasHiddenOpacity, new PropertyPath(OpacityProperty));
            Storyboard.SetTarget(canvasHiddenOpacity, this);
            storyboard2.Children.Add(canvasHiddenOpacity);
            canvasHidden.Storyboard = storyboard2;
            // Both states sit in one group, so entering one leaves the other.
            root.States.Add(canvasShown);
            root.States.Add(canvasHidden);
        }

        #endregion
    }
}

// Stand-in for the Blend SDK's Microsoft.Expression.Interactivity.Layout.FluidMoveBehaviorBase and
// FluidMoveBehavior (Microsoft.Expression.Interactions, not served): a Behavior from
// System.Windows.Interactivity with IsActive and the non-public static TagDictionary that
// Controls' TabMenuPanel reads by reflection. It records the element it is attached to while
// active; it does not animate layout changes.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interactivity;

namespace Microsoft.Expression.Interactivity.Layout
{
    public abstract class FluidMoveBehaviorBase : Behavior<FrameworkElement>
    {
        /// <summary>
        /// Elements that an active behaviour is attached to, keyed by the element.
        /// </summary>
        internal static readonly Dictionary<object, FluidMoveBehaviorBase> TagDictionary = new Dictionary<object, FluidMoveBehaviorBase>();

        public static readonly DependencyProperty IsActiveProperty =
            DependencyProperty.Register("IsActive", typeof(bool), typeof(FluidMoveBehaviorBase), new PropertyMetadata(true, IsActiveChanged));

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

        private static void IsActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((FluidMoveBehaviorBase)d).UpdateTag();
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            UpdateTag();
        }

        protected override void OnDetaching()
        {
            if (AssociatedObject != null)
            {
                TagDictionary.Remove(AssociatedObject);
            }
            base.OnDetaching();
        }

        private void UpdateTag()
        {
            if (AssociatedObject == null)
            {
                return;
            }
            if (IsActive)
            {
                TagDictionary[AssociatedObject] = this;
            }
            else
            {
                TagDictionary.Remove(AssociatedObject);
            }
        }
    }

    public sealed class FluidMoveBehavior : FluidMoveBehaviorBase
    {
        protected override Freezable CreateInstanceCore()
        {
            return new FluidMoveBehavior();
        }
    }
}

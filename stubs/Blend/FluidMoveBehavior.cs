// Stand-in for the Blend SDK's Microsoft.Expression.Interactivity.Layout.FluidMoveBehaviorBase and
// FluidMoveBehavior (Microsoft.Expression.Interactions, not served): a Behavior from
// System.Windows.Interactivity with IsActive and the non-public static TagDictionary that
// Controls' TabMenuPanel reads by reflection. It does not animate layout changes, so it tracks no
// elements and TagDictionary stays empty.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interactivity;

namespace Microsoft.Expression.Interactivity.Layout
{
    public abstract class FluidMoveBehaviorBase : Behavior<FrameworkElement>
    {
        internal static readonly Dictionary<object, FluidMoveBehaviorBase> TagDictionary = new Dictionary<object, FluidMoveBehaviorBase>();

        public static readonly DependencyProperty IsActiveProperty =
            DependencyProperty.Register("IsActive", typeof(bool), typeof(FluidMoveBehaviorBase), new PropertyMetadata(true));

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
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

// Stand-in for the Blend SDK's Microsoft.Expression.Interactivity.Core.ExtendedVisualStateManager
// (Microsoft.Expression.Interactions, not served): only the UseFluidLayout attached property that
// Controls sets. The value is kept; no fluid layout animation is done, the ordinary
// VisualStateManager transitions run as they are.
using System.Windows;

namespace Microsoft.Expression.Interactivity.Core
{
    public class ExtendedVisualStateManager : VisualStateManager
    {
        public static readonly DependencyProperty UseFluidLayoutProperty =
            DependencyProperty.RegisterAttached("UseFluidLayout", typeof(bool), typeof(ExtendedVisualStateManager), new PropertyMetadata(false));

        public static void SetUseFluidLayout(DependencyObject obj, bool value)
        {
            obj.SetValue(UseFluidLayoutProperty, value);
        }
    }
}

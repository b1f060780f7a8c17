/*
 * Declares a ContentControl whose only addition is the ClippedType dependency property, which
 * defaults to ClippedType.Eclipse. The static constructor points the default style key at this
 * type, so the control takes its template from a style keyed to it; nothing in the class itself
 * reads ClippedType.
 */
using System.Windows;
using System.Windows.Controls;

namespace Valrivan.ZenlaLia.Controls
{
    public class ClippedContentControl : ContentControl
    {
      public static readonly DependencyProperty ClippedTypeProperty =
            DependencyProperty.Register("ClippedType", typeof(ClippedType), typeof(ClippedContentControl), new PropertyMetadata(ClippedType.Eclipse));

        public ClippedType ClippedType
        {
            get { return (ClippedType)GetValue(ClippedTypeProperty); }
            set { SetValue(ClippedTypeProperty, value); }
        }

        static ClippedContentControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ClippedContentControl), new FrameworkPropertyMetadata(typeof(ClippedContentControl)));
        }
         
    }
}

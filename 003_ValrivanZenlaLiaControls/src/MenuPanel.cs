using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Valrivan.ZenlaLia.Controls
{
    /// <summary>
    /// Follow steps 1a or 1b and then 2 to use this custom control in a XAML file.
    ///
    /// Step 1a) Using this custom control in a XAML file that exists in the current project.
    /// Add this XmlNamespace attribute to the root element of the markup file where it is 
    /// to be used:
    ///
    ///     xmlns:MyNamespace="clr-namespace:Valrivan.ZenlaLia.Controls"
    ///
    ///
    /// Step 1b) Using this custom control in a XAML file that exists in a different project.
    /// Add this XmlNamespace attribute to the root element of the markup file where it is 
    /// to be used:
    ///
    ///     xmlns:MyNamespace="clr-namespace:Valrivan.ZenlaLia.Controls;assembly=Valrivan.ZenlaLia.Controls"
    ///
    /// You will also need to add a project reference from the project where the XAML file lives
    /// to this project and Rebuild to avoid compilation errors:
    ///
    ///     Right click on the target project in the Solution Explorer and
    ///     "Add Reference"->"Projects"->[Browse to and select this project]
    ///
    ///
    /// Step 2)
    /// Go ahead and use your control in the XAML file.
    ///
    ///     <MyNamespace:MenuPanel/>
    ///
    /// </summary>
    public class MenuPanel : MenuBase
    {

        /// <summary>
        /// Points the default style at MenuPanel, so this panel needs a theme style keyed to its
        /// own type in order to render.
        /// </summary>
        static MenuPanel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MenuPanel), new FrameworkPropertyMetadata(typeof(MenuPanel)));
        }

		/// <summary>
		/// No metadata is given, so the default is null until a style or template sets it. The
		/// template is expected to use it for the check area.
		/// </summary>
		public static readonly DependencyProperty CheckAreaBackgroundProperty=
		 DependencyProperty.Register(
                 "CheckAreaBackground",
                 typeof(Brush),
                 typeof(MenuPanel),null);

		public Brush CheckAreaBackground
		{
			get { return (Brush)GetValue(CheckAreaBackgroundProperty); }
			set { SetValue(CheckAreaBackgroundProperty, value); }
		}

    }
}

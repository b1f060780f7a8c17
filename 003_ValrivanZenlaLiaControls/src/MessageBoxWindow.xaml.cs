using System.Windows;
using System.Windows.Controls;

namespace Valrivan.ZenlaLia.Controls
{
	/// <summary>
	/// Interaction logic for MessageBoxWindow.xaml
	/// </summary>
	public partial class MessageBoxWindow : EnhancedDMWindow
	{
		public MessageBoxWindow()
		{
			// Loads the XAML layout; named elements are null before this call.
			this.InitializeComponent();
		}
	}
}

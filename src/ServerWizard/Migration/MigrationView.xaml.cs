/*
 * Code-behind for the migration screen: the constructor builds the XAML content and creates a
 * ViewModelCoordinator for this control, and the output text box is kept scrolled to its newest
 * text.
 */
using System.Windows;
using System.Windows.Controls;
using Oblatix.ManicTime.ServerWizard.Infrastructure.Ui;

namespace Oblatix.ManicTime.ServerWizard.ServerWizard.Migration
{
	/// <summary>
	/// Interaction logic for MigrationView.xaml
	/// </summary>
	public partial class MigrationView : UserControl
	{
		public MigrationView()
		{
			InitializeComponent();
			new ViewModelCoordinator(this);
		}

		private void ManicTimeOutpuTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
		{
			// This runs on every text change, so each appended progress line stays in view.
			ManicTimeOutpuTextBox.ScrollToEnd();
		}
	}
}

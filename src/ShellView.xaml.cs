/*
 * Code-behind for the shell: it loads the XAML, attaches a ViewModelCoordinator, and scrolls the
 * log box to its end on every text change so the newest lines stay visible.
 */
using System.Windows.Controls;
using Oblatix.ManicTime.ServerWizard.Infrastructure.Ui;

namespace Oblatix.ManicTime.ServerWizard;

/// <summary>
/// Interaction logic for ShellView.xaml
/// </summary>
public partial class ShellView : UserControl
{
	public ShellView()
	{
		InitializeComponent();
		new ViewModelCoordinator(this);
	}

	private void SetupLogBox_OnTextChanged(object sender, TextChangedEventArgs e)
	{
		SetupLogBox.ScrollToEnd();
	}
}

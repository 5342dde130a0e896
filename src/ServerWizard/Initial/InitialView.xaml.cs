/*
 * Code-behind that builds the initial view from its XAML and then hands the view to a
 * ViewModelCoordinator.
 */
using System.Windows.Controls;
using Oblatix.ManicTime.ServerWizard.Infrastructure.Ui;

namespace Oblatix.ManicTime.ServerWizard.ServerWizard.Initial;

public partial class InitialView : UserControl
{
	public InitialView()
	{
		InitializeComponent();
		new ViewModelCoordinator(this);
	}
}

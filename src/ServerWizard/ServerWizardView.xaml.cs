/*
 * Code-behind for the wizard view: it loads the XAML and attaches a ViewModelCoordinator.
 */
using System.Windows.Controls;
using Oblatix.ManicTime.ServerWizard.Infrastructure.Ui;

namespace Oblatix.ManicTime.ServerWizard.ServerWizard;

public partial class ServerWizardView : UserControl
{
	public ServerWizardView()
	{
		InitializeComponent();
		new ViewModelCoordinator(this);
	}
}

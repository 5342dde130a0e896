/*
 * Firewall page with no action of its own; Next leads to the HTTPS setup page.
 */
using Oblatix.ManicTime.ServerWizard.SetupLogs;

namespace Oblatix.ManicTime.ServerWizard.ServerWizard.FirewallSetup;

public class FirewallSetupViewModel : WizardPage
{
	public FirewallSetupViewModel(SetupLog setupLog)
	{
		SetupLog = setupLog;
		Title = "Firewall Setup";
		SelectedNextPage = ServerWizardPages.GetPage(Pages.HttpsSetup);
	}
}

/*
 * Authentication page with no action of its own; Next leads to the firewall setup page.
 */
using Oblatix.ManicTime.ServerWizard.SetupLogs;

namespace Oblatix.ManicTime.ServerWizard.ServerWizard.AuthenticationSetup;

public class AuthenticationSetupViewModel : WizardPage
{
	public AuthenticationSetupViewModel(SetupLog setupLog)
	{
		SetupLog = setupLog;
		Title = "Authentication Setup";
		SelectedNextPage = ServerWizardPages.GetPage(Pages.FirewallSetup);
	}
}

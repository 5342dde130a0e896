/*
 * A wizard page for HTTPS setup that writes to the shared setup log and by default leads to the
 * final page.
 */
using Oblatix.ManicTime.ServerWizard.SetupLogs;

namespace Oblatix.ManicTime.ServerWizard.ServerWizard.HttpsSetup;

public class HttpsSetupViewModel : WizardPage
{
	public HttpsSetupViewModel(SetupLog setupLog)
	{
		SetupLog = setupLog;
		Title = "Https Setup";
		SelectedNextPage = ServerWizardPages.GetPage(Pages.FinalPage);
	}
}

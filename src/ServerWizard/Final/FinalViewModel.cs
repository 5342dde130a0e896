using Oblatix.ManicTime.ServerWizard.SetupLogs;

namespace Oblatix.ManicTime.ServerWizard.ServerWizard.Final;

/// <summary>
/// Last page: it leads nowhere, so Next stays off.
/// </summary>
public class FinalViewModel : WizardPage
{
	public FinalViewModel(SetupLog setupLog)
	{
		SetupLog = setupLog;
		Title = "Setup Finished";
	}
}

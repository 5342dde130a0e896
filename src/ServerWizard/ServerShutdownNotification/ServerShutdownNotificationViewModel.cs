/*
 * Wizard page with nothing to check: MoveNext always returns true. The next page is fixed once, at
 * construction, to V2UpgradeFinish when the selected feature is Server and to Greetings otherwise.
 */
using Oblatix.ManicTime.ServerWizard.CommonSettings;
using Oblatix.ManicTime.ServerWizard.Infrastructure.Ui;
using Oblatix.ManicTime.ServerWizard.SetupLogs;

namespace Oblatix.ManicTime.ServerWizard.ServerWizard.ServerShutdownNotification;

public class ServerShutdownNotificationViewModel : WizardPage
{
    public ServerShutdownNotificationViewModel(SetupLog setupLog)
    {
        SetupLog = setupLog;
        IsInitialPage = false;
        Action = MoveNext;
        Title = "ManicTime Server Setup";
        SelectedNextPage =
            ServerWizardPages.GetPage(CommonSetupHelper.SelectedFeature == ManicTimeFeature.Server ? Pages.V2UpgradeFinish : Pages.Greetings);
    }

    private bool MoveNext()
    {
        return true;
    }
}

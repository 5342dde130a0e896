/*
 * Page for creating a new SQL Server database; it sets its title and leads to the credentials page
 * by default.
 */
using Oblatix.ManicTime.ServerWizard.SetupLogs;

namespace Oblatix.ManicTime.ServerWizard.ServerWizard.SqlSetup.CreateNew;

public class SqlSetupCreateNewViewModel : WizardPage
{
	public SqlSetupCreateNewViewModel(SetupLog setupLog)
	{
		SetupLog = setupLog;
		Title = "MsSql Setup - Create new database";
		SelectedNextPage = ServerWizardPages.GetPage(Pages.SqlSetupCredentials);
	}
}

using Oblatix.ManicTime.ServerWizard.CommonSettings;
using Oblatix.ManicTime.ServerWizard.SetupLogs;

namespace Oblatix.ManicTime.ServerWizard.ServerWizard.SqlSetup.CreateNew.DatabaseCredentials;

public class SqlSetupCredentialsViewModel : WizardPage
{
	public SqlSetupCredentialsViewModel(SetupLog setupLog)
	{
		SetupLog = setupLog;
		Action = MoveNext;
		Title = "MsSql Setup - Database credentials";
		SelectedNextPage = ServerWizardPages.GetPage(Pages.DatabaseStructureCreation);
	}

	/// <summary>
	/// An upgrade goes on to migration, a fresh setup to structure creation.
	/// </summary>
	private bool MoveNext()
	{
		SelectedNextPage = ServerWizardPages.GetPage(CommonSetupHelper.IsUpgrade ? Pages.Migration : Pages.DatabaseStructureCreation);
		return true;
	}
}

/*
 * Credentials page for a new PostgreSQL database; its next page is settled only when Next is
 * pressed, from the upgrade flag at that moment.
 */
using Oblatix.ManicTime.ServerWizard.CommonSettings;
using Oblatix.ManicTime.ServerWizard.SetupLogs;

namespace Oblatix.ManicTime.ServerWizard.ServerWizard.PostgreSetup.CreateNew.DatabaseCredentials;

public class PostgreSqlSetupCredentialsViewModel : WizardPage
{
	public PostgreSqlSetupCredentialsViewModel(SetupLog setupLog)
	{
		SetupLog = setupLog;
		// Action runs before the wizard moves, so CommonSetupHelper.IsUpgrade is read at click
		// time, and the constructor's default below only holds until then.
		Action = MoveNext;
		Title = "PostgreSql Setup - Database credentials";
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

using Oblatix.ManicTime.ServerWizard.SetupLogs;

namespace Oblatix.ManicTime.ServerWizard.ServerWizard.PostgreSetup.CreateNew;

public class PostgreSqlSetupCreateNewViewModel : WizardPage
{
	private string _sqlServerPassword;

	public PostgreSqlSetupCreateNewViewModel(SetupLog setupLog)
	{
		SetupLog = setupLog;
		Title = "PostgreSql Setup - Create new database";
		SelectedNextPage = ServerWizardPages.GetPage(Pages.PostgreSqlSetupCredentials);
	}

	protected override void OnViewAttached(bool isReattached)
	{
		base.OnViewAttached(isReattached);

		// The password is not a bound property, so it is pushed back into the view when the page
		// is shown again.
		if (_sqlServerPassword != null)
			InvokeView<IPostgreSqlSetupCreateNewView>(v => v.SetSqlServerPassword(_sqlServerPassword));
	}

	public void SetSqlServerPassword(string sqlServerPassword) => _sqlServerPassword = sqlServerPassword;
}

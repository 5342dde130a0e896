/*
 * Database page whose Next action can first add TrustServerCertificate=True to MsSql connection
 * strings and save the configuration, then picks the final page in MsiUpgrade mode or
 * authentication setup otherwise; a failed patch shows its error and returns false.
 */
using System;
using Oblatix.ManicTime.ServerWizard.CommonSettings;
using Oblatix.ManicTime.ServerWizard.SetupLogs;

namespace Oblatix.ManicTime.ServerWizard.ServerWizard.DatabaseStructureCreation;

public class DatabaseStructureCreationViewModel : WizardPage
{
	public DatabaseStructureCreationViewModel(SetupLog setupLog)
	{
		SetupLog = setupLog;
		Action = MoveNext;
		Title = "Database Structure Creation";
		SelectedNextPage = ServerWizardPages.GetPage(Pages.AuthenticationSetup);
	}

	/// <summary>
	/// Set in upgrade mode: MsSql connection strings written before TrustServerCertificate was
	/// added get it, and the configuration is saved.
	/// </summary>
	public bool ShouldPatchMsSqlConnectionString { get; set; }

	private bool MoveNext()
	{
		// Patching runs first, so a failure returns before SelectedNextPage is changed.
		if (ShouldPatchMsSqlConnectionString && !PatchMsSqlConnectionStrings())
			return false;

		SelectedNextPage = ServerWizardPages.GetPage(CommonSetupHelper.SelectedWizardMode == WizardMode.MsiUpgrade ? Pages.FinalPage : Pages.AuthenticationSetup);
		return true;
	}

	private bool PatchMsSqlConnectionStrings()
	{
		try
		{
			// Covers the main and the reporting database, each read through dotted keys.
			foreach (var database in new[] { "database", "reporting.database" })
			{
				var connectionString = CommonSetupHelper.ServerConfiguration.Get<string>(database + ".connectionString");
				// Non-MsSql, missing or already patched strings are skipped; for example,
				// "Server=db;" becomes "Server=db; TrustServerCertificate=True".
				if (CommonSetupHelper.ServerConfiguration.Get<string>(database + ".provider") != "MsSql"
				    || connectionString == null
				    || connectionString.Contains("TrustServerCertificate", StringComparison.OrdinalIgnoreCase))
					continue;

				// The same option, in the same form, as the MsSql page writes.
				CommonSetupHelper.ServerConfiguration = CommonSetupHelper.ServerConfiguration.Update(database + ".connectionString", connectionString.TrimEnd(' ', ';') + "; TrustServerCertificate=True");
				SetupLog.WriteInfo("Added TrustServerCertificate=True to {0}.connectionString", database);
			}

			// The file is rewritten even when neither string changed.
			CommonSetupHelper.SaveServerConfiguration();
		}
		catch (Exception ex)
		{
			ShowError(ex);
			return false;
		}

		return true;
	}
}

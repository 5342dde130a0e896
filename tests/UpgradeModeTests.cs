/*
 * Checks the database structure page in MSI upgrade mode with MsSql patching switched on. An MsSql
 * core connection string without TrustServerCertificate is expected to be saved with ";
 * TrustServerCertificate=True" appended. One that already sets it is expected to be saved
 * unchanged, and the PostgreSql reporting string must survive untouched. The page is then expected
 * to lead to the final page.
 */
using System.IO;
using Oblatix.ManicTime.ServerWizard.CommonSettings;
using Oblatix.ManicTime.ServerWizard.Infrastructure.Settings;
using Oblatix.ManicTime.ServerWizard.ServerWizard.DatabaseStructureCreation;
using Oblatix.ManicTime.ServerWizard.ServerWizard.Final;
using Xunit;

namespace Oblatix.ManicTime.ServerWizard.Tests;

public class UpgradeModeTests
{
	/// <summary>
	/// The first case lacks the key, so the saved value gains it. The second already says False, so
	/// the saved value equals the input.
	/// </summary>
	[Theory]
	[InlineData("Server=.; Database=Core; Trusted_Connection=True", "Server=.; Database=Core; Trusted_Connection=True; TrustServerCertificate=True")]
	[InlineData("Server=.; Database=Core; TrustServerCertificate=False", "Server=.; Database=Core; TrustServerCertificate=False")]
	public void StructurePagePatchesOnlyMsSqlConnectionStringsAndSavesTheConfiguration(string coreConnectionString, string savedConnectionString)
	{
		var test = new TestWizard();
		const string reportConnectionString = "Host=localhost; Port=5432; Database=Reports; SSL Mode=Prefer;";
		// The settings file is written into the wizard's target directory before the page runs, so
		// the page has an existing configuration to patch.
		File.WriteAllText(Path.Combine(test.TargetDirectory, "ManicTimeServerSettings.json"), new DynamicSettings(null)
			.Update("database.provider", "MsSql").Update("database.connectionString", coreConnectionString)
			.Update("reporting.database.provider", "PostgreSql").Update("reporting.database.connectionString", reportConnectionString)
			.Serialize());

		// What ShellViewModel does when started with "msiupgrade".
		CommonSetupHelper.SelectedWizardMode = WizardMode.MsiUpgrade;
		// Mode and configuration are static state on CommonSetupHelper, set here before the page
		// is fetched.
		CommonSetupHelper.ServerConfiguration = new DynamicSettings(File.ReadAllText(CommonSetupHelper.SourceNewServerConfigurationPath), null);
		var page = test.Page<DatabaseStructureCreationViewModel>();
		page.ShouldPatchMsSqlConnectionString = true;

		// Action returning true means the step succeeded and navigation may proceed.
		Assert.True(page.Action());

		Assert.Equal(typeof(FinalViewModel), page.SelectedNextPage);
		// Re-reading the file from disk checks what was persisted rather than what is held in
		// memory.
		var saved = new DynamicSettings(File.ReadAllText(Path.Combine(test.TargetDirectory, "ManicTimeServerSettings.json")), null);
		Assert.Equal(savedConnectionString, saved.Get<string>("database.connectionString"));
		Assert.Equal(reportConnectionString, saved.Get<string>("reporting.database.connectionString"));
	}
}

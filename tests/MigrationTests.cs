/*
 * Builds an installed server folder, moves the wizard to the migration page and checks what ends
 * up in the target folder, including a failed move retried with Remigrate.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Oblatix.ManicTime.ServerWizard.CommonSettings;
using Oblatix.ManicTime.ServerWizard.ServerWizard.DatabaseStructureCreation;
using Oblatix.ManicTime.ServerWizard.ServerWizard.Migration;
using Xunit;

namespace Oblatix.ManicTime.ServerWizard.Tests;

/// <summary>
/// An installed server in a source folder (the stand-in from stubs/ as its program) is migrated
/// into the target folder.
/// </summary>
public class MigrationTests
{
	/// <summary>
	/// The folder holds the server program, its config and settings files, and one old log under
	/// Data\Logs.
	/// </summary>
	private static string InstalledServer()
	{
		var source = TestWizard.NewDirectory("wizard-source");
		File.Copy(Path.Combine(AppContext.BaseDirectory, "ManicTimeServer.exe"), Path.Combine(source, "ManicTimeServer.exe"));
		File.WriteAllText(Path.Combine(source, "ManicTimeServer.exe.config"), "<configuration />");
		File.WriteAllText(Path.Combine(source, "ManicTimeServerSettings.json"), "{ \"server\": { \"port\": 8080 } }");
		Directory.CreateDirectory(Path.Combine(source, "Data", "Logs"));
		File.WriteAllText(Path.Combine(source, "Data", "Logs", "Server.log"), "old log");
		return source;
	}

	private static async Task<MigrationViewModel> ShowPage(TestWizard test)
	{
		// From the first page, two Next steps are expected to reach the migration page.
		test.Next();
		test.Next();
		var page = Assert.IsType<MigrationViewModel>(test.Wizard.CurrentPage);
		// After a view is attached, the test waits until a final status is set and processing has
		// ended.
		page.AttachView(new object());
		await TestWizard.WaitUntil(() => page.TristateMessageStatus is TristateMessageStatus.Success or TristateMessageStatus.Error && !page.IsProcessing);
		return page;
	}

	[Fact]
	public async Task ServerIsStoppedAndItsLogsAndConfigurationMoveIntoTheTarget()
	{
		var source = InstalledServer();
		var test = new TestWizard(source);
		// A copy kept from an earlier migration is replaced.
		File.WriteAllText(Path.Combine(test.TargetDirectory, "ManicTimeServer.exe.old.config"), "<earlier />");

		var page = await ShowPage(test);

		Assert.Equal(TristateMessageStatus.Success, page.TristateMessageStatus);
		Assert.Contains($"ManicTime Server in {source} stopped.", File.ReadAllText(test.WizardLogPath));
		Assert.Equal("old log", File.ReadAllText(Path.Combine(test.TargetDirectory, "Data", "Logs", "Server.log")));
		// The logs are moved rather than copied: they exist in the target and are gone from the
		// source.
		Assert.False(Directory.Exists(Path.Combine(source, "Data", "Logs")));
		// The source config lands as the .old.config file, replacing the one written before the
		// run.
		Assert.Equal("<configuration />", File.ReadAllText(Path.Combine(test.TargetDirectory, "ManicTimeServer.exe.old.config")));
		Assert.Contains("\"port\": 8080", File.ReadAllText(Path.Combine(test.TargetDirectory, "ManicTimeServerSettings.json")));

		// After success, Next leads on to database structure creation.
		test.Next();
		Assert.IsType<DatabaseStructureCreationViewModel>(test.Wizard.CurrentPage);
	}

	[Fact]
	public async Task AFailedStepKeepsNextOffUntilRemigrateSucceeds()
	{
		var test = new TestWizard(InstalledServer());
		// A file where the target's data folder belongs makes the move into the target fail.
		var blockingFile = Path.Combine(test.TargetDirectory, "Data");
		File.WriteAllText(blockingFile, "");

		var page = await ShowPage(test);

		Assert.Equal(TristateMessageStatus.Error, page.TristateMessageStatus);
		// After the error, Next stays disabled, so the wizard cannot pass an unfinished migration.
		Assert.False(test.Wizard.NextCommand.CanExecute);

		File.Delete(blockingFile);
		// With the blocking file removed, Remigrate runs again and the old log reaches the target.
		page.RemigrateCommand.Execute(null);
		await TestWizard.WaitUntil(() => page.TristateMessageStatus == TristateMessageStatus.Success && !page.IsProcessing);

		Assert.True(test.Wizard.NextCommand.CanExecute);
		Assert.Equal("old log", File.ReadAllText(Path.Combine(test.TargetDirectory, "Data", "Logs", "Server.log")));
	}
}

/*
 * Follows the SQL Server existing-database page without a reachable server: the offered server
 * list, the input checks, a failed connection attempt, and which edits after validation block
 * saving. Saved strings are read back with SqlConnectionStringBuilder.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Microsoft.Data.SqlClient;
using Oblatix.ManicTime.ServerWizard.CommonSettings;
using Oblatix.ManicTime.ServerWizard.Infrastructure.Settings;
using Oblatix.ManicTime.ServerWizard.ServerWizard;
using Oblatix.ManicTime.ServerWizard.ServerWizard.Initial;
using Oblatix.ManicTime.ServerWizard.ServerWizard.SqlSetup.AlreadyCreated;
using Xunit;

namespace Oblatix.ManicTime.ServerWizard.Tests;

/// <summary>
/// SQL Server does not run here: the page is followed up to the connection attempt.
/// </summary>
public class SqlSetupTests
{
	/// <summary>
	/// Waits for the preloader, steps through InitialViewModel to the page, attaches a view and
	/// waits for the server list.
	/// </summary>
	private static async Task<SqlSetupAlreadyCreatedViewModel> ShowPage(TestWizard test)
	{
		// The preloader that ShellViewModel started has run by the time the page is shown.
		await test.Container.Resolve<IDataPreloader[]>().Single().AwaitResult();
		test.Next();
		test.Page<InitialViewModel>().SelectedNextPage = typeof(SqlSetupAlreadyCreatedViewModel);
		test.Next();
		var page = Assert.IsType<SqlSetupAlreadyCreatedViewModel>(test.Wizard.CurrentPage);
		page.AttachView(new object());
		await TestWizard.WaitUntil(() => page.IsServerListLoaded);
		return page;
	}

	private static async Task<TristateMessageStatus> Validate(SqlSetupAlreadyCreatedViewModel page)
	{
		page.ValidateSqlServerConnectionCommand.Execute(null);
		await TestWizard.WaitUntil(() => page.TristateConnectionValidationStatus is TristateMessageStatus.Success or TristateMessageStatus.Error);
		return page.TristateConnectionValidationStatus;
	}

	[Fact]
	public async Task WithoutListedServersTheLocalInstancesAreOffered()
	{
		var page = await ShowPage(new TestWizard());

		// With no servers listed on the network, the list falls back to the local default instance
		// and SQLEXPRESS, and SQLEXPRESS is preselected.
		Assert.Equal(new[] { ".", @".\SQLEXPRESS" }, page.ServerList.Select(s => s.Key));
		Assert.Equal(@".\SQLEXPRESS", page.SelectedServer.Key);
	}

	[Fact]
	public async Task ValidationRefusesAShortPasswordAndAnEmptyReportDatabaseName()
	{
		var test = new TestWizard();
		var page = await ShowPage(test);
		// The typed server text is filled in from the selection before validating.
		page.SelectedServerText = page.SelectedServer.Name;

		page.SetSqlServerPassword("short");
		Assert.Equal(TristateMessageStatus.Error, await Validate(page));
		Assert.Contains("Password is too short.", test.SetupLog.SetupLogText);

		page.SetSqlServerPassword("long enough password");
		page.ReportDatabaseName = "";
		Assert.Equal(TristateMessageStatus.Error, await Validate(page));
		Assert.Contains("Enter report database name.", test.SetupLog.SetupLogText);
	}

	[Fact]
	public async Task AServerThatDoesNotAnswerEndsInError()
	{
		var test = new TestWizard();
		var page = await ShowPage(test);
		page.SelectedServer = null;
		// The ",1" suffix points at port 1 on localhost, where nothing answers, so the attempt
		// fails.
		page.SelectedServerText = "localhost,1";
		page.SetSqlServerPassword("long enough password");

		Assert.Equal(TristateMessageStatus.Error, await Validate(page));
		Assert.Contains("Validating connection to database 'ManicTimeCore' ...", test.SetupLog.SetupLogText);
		// BusyText is cleared once the failed attempt ends.
		Assert.Null(page.BusyText);
	}

	/// <summary>
	/// No SQL Server answers here, so a passed validation is stood in by its status.
	/// </summary>
	[Fact]
	public async Task OnlyValidatedValuesAreSavedAndTheyKeepTheirMeaning()
	{
		var test = new TestWizard();
		var page = await ShowPage(test);
		page.SqlServerUsername = "user;name";
		// Each edit follows a Success status, and Next must keep the page, so changing the
		// database name or the password voids the earlier validation.
		foreach (var edit in new Action[] { () => page.DatabaseName = "Core;Reports", () => page.SetSqlServerPassword("pass;word=1") })
		{
			page.TristateConnectionValidationStatus = TristateMessageStatus.Success;
			edit();
			test.Next();
			Assert.Same(page, test.Wizard.CurrentPage);
		}

		// With no edit after the status, Next saves the settings.
		page.TristateConnectionValidationStatus = TristateMessageStatus.Success;
		test.Next();

		var settings = new DynamicSettings(File.ReadAllText(Path.Combine(test.TargetDirectory, "ManicTimeServerSettings.json")), null);
		// Reading the saved string back shows that ';' and '=' in typed values stay inside their
		// values.
		var builder = new SqlConnectionStringBuilder(settings.Get<string>("database.connectionString"));
		Assert.Equal("Core;Reports", builder.InitialCatalog);
		Assert.Equal("user;name", builder.UserID);
		Assert.Equal("pass;word=1", builder.Password);
		// The saved string also trusts the server certificate.
		Assert.True(builder.TrustServerCertificate);
	}
}

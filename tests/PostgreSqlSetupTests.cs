/*
 * Drives the PostgreSQL pages against a live server. A validated existing database is written into
 * the target's settings file with the password masked in the log. A failed or stale validation
 * keeps the wizard on the page, and passwords return to a newly attached view when the user comes
 * back. The last test checks that built connection strings survive Npgsql parsing.
 */
using System.IO;
using System.Threading.Tasks;
using Npgsql;
using Oblatix.ManicTime.ServerWizard.CommonSettings;
using Oblatix.ManicTime.ServerWizard.Infrastructure.Settings;
using Oblatix.ManicTime.ServerWizard.ServerWizard;
using Oblatix.ManicTime.ServerWizard.ServerWizard.DatabaseStructureCreation;
using Oblatix.ManicTime.ServerWizard.ServerWizard.Initial;
using Oblatix.ManicTime.ServerWizard.ServerWizard.PostgreSetup;
using Oblatix.ManicTime.ServerWizard.ServerWizard.PostgreSetup.AlreadyCreated;
using Oblatix.ManicTime.ServerWizard.ServerWizard.PostgreSetup.CreateNew;
using Oblatix.ManicTime.ServerWizard.ServerWizard.PostgreSetup.CreateNew.DatabaseCredentials;
using Xunit;

namespace Oblatix.ManicTime.ServerWizard.Tests;

/// <summary>
/// Runs against the PostgreSQL on localhost:5432 that .ci/run starts, with the role and databases
/// of the page's defaults.
/// </summary>
public class PostgreSqlSetupTests
{
	/// <summary>
	/// Must match the password of the role the test databases use.
	/// </summary>
	private const string Password = "ManicTimePassword";

	/// <summary>
	/// Implements both page view interfaces and keeps the last password the view model pushed in.
	/// </summary>
	private class PasswordView : IPostgreSqlSetupAlreadyCreatedView, IPostgreSqlSetupCreateNewView
	{
		public string Password { get; private set; }

		public void SetSqlServerPassword(string password) => Password = password;
	}

	/// <summary>
	/// The first Next reaches InitialViewModel, whose SelectedNextPage is set to the wanted type;
	/// MoveNext still accepts it only if it is among that page's AvailableNextPages.
	/// </summary>
	private static TPage ShowPage<TPage>(TestWizard test) where TPage : WizardPage
	{
		test.Next();
		test.Page<InitialViewModel>().SelectedNextPage = typeof(TPage);
		test.Next();
		var page = Assert.IsType<TPage>(test.Wizard.CurrentPage);
		page.AttachView(new PasswordView());
		return page;
	}

	private static async Task<TristateMessageStatus> Validate(PostgreSqlSetupAlreadyCreatedViewModel page)
	{
		// Validation ends asynchronously, so the status is polled until it settles on Success or
		// Error.
		page.ValidateSqlServerConnectionCommand.Execute(null);
		await TestWizard.WaitUntil(() => page.TristateConnectionValidationStatus is TristateMessageStatus.Success or TristateMessageStatus.Error);
		return page.TristateConnectionValidationStatus;
	}

	[Fact]
	public async Task ValidatedDatabasesAreWrittenIntoTheSettingsFile()
	{
		var test = new TestWizard();
		var page = ShowPage<PostgreSqlSetupAlreadyCreatedViewModel>(test);
		// Sets the password on the view model directly, as the view's PasswordChanged handler
		// does.
		page.SetSqlServerPassword(Password);

		Assert.Equal(TristateMessageStatus.Success, await Validate(page));
		test.Next();

		Assert.IsType<DatabaseStructureCreationViewModel>(test.Wizard.CurrentPage);
		var settings = new DynamicSettings(File.ReadAllText(Path.Combine(test.TargetDirectory, "ManicTimeServerSettings.json")), null);
		Assert.Equal("PostgreSql", settings.Get<string>("database.provider"));
		// Both connection strings carry the page's default host, port, user and database names,
		// with the password in full.
		Assert.Equal("Host=localhost; Port=5432; Database=ManicTimeCore; SSL Mode=Prefer; User Id=ManicTimeUser; Password=ManicTimePassword;", settings.Get<string>("database.connectionString"));
		Assert.Equal("ManicTimeCore", settings.Get<string>("database.name"));
		Assert.Equal("PostgreSql", settings.Get<string>("reporting.database.provider"));
		Assert.Equal("Host=localhost; Port=5432; Database=ManicTimeReports; SSL Mode=Prefer; User Id=ManicTimeUser; Password=ManicTimePassword;", settings.Get<string>("reporting.database.connectionString"));
		Assert.Equal("ManicTimeReports", settings.Get<string>("reporting.database.name"));
		// In the on-screen log the password appears only as ***.
		Assert.Contains("Password=***;", test.SetupLog.SetupLogText);
		Assert.DoesNotContain(Password, test.SetupLog.SetupLogText);

		// Back on the page, a new view gets the password the old one handed in.
		test.Wizard.BackCommand.Execute(null);
		page.DetachView();
		var view = new PasswordView();
		page.AttachView(view);
		Assert.Equal(Password, view.Password);
	}

	[Fact]
	public async Task AWrongPasswordOrAnEmptyDatabaseNameEndsInError()
	{
		var test = new TestWizard();
		var page = ShowPage<PostgreSqlSetupAlreadyCreatedViewModel>(test);

		page.SetSqlServerPassword("wrong password");
		Assert.Equal(TristateMessageStatus.Error, await Validate(page));
		// The server's own authentication error is copied into the setup log.
		Assert.Contains("password authentication failed for user \"ManicTimeUser\"", test.SetupLog.SetupLogText);

		page.SetSqlServerPassword(Password);
		// An empty core database name fails validation, and its prompt is the last log line.
		page.DatabaseName = "";
		Assert.Equal(TristateMessageStatus.Error, await Validate(page));
		Assert.EndsWith("Enter core database name." + System.Environment.NewLine, test.SetupLog.SetupLogText);
	}

	[Fact]
	public async Task ADatabaseNameEditedAfterValidationIsNotSavedUnvalidated()
	{
		var test = new TestWizard();
		var page = ShowPage<PostgreSqlSetupAlreadyCreatedViewModel>(test);
		page.SetSqlServerPassword(Password);
		Assert.Equal(TristateMessageStatus.Success, await Validate(page));

		// Changing a name after a successful validation makes that result stale: Next keeps the
		// page and logs that the connection is not validated.
		page.ReportDatabaseName = "ManicTimeCore";
		test.Next();

		Assert.Same(page, test.Wizard.CurrentPage);
		Assert.Contains("Server connection has not been successfully validated yet", test.SetupLog.SetupLogText);
	}

	[Fact]
	public void CreateNewPageGivesTheTypedPasswordBackWhenTheUserComesBack()
	{
		var test = new TestWizard();
		var page = ShowPage<PostgreSqlSetupCreateNewViewModel>(test);
		page.SetSqlServerPassword(Password);

		// The create-new page leads to the credentials page, and Back returns the same page
		// instance.
		test.Next();
		Assert.IsType<PostgreSqlSetupCredentialsViewModel>(test.Wizard.CurrentPage);
		page.DetachView();
		test.Wizard.BackCommand.Execute(null);
		Assert.Same(page, test.Wizard.CurrentPage);

		var view = new PasswordView();
		page.AttachView(view);
		Assert.Equal(Password, view.Password);
	}

	[Fact]
	public void BuiltStringsAreReadByNpgsqlAsTyped()
	{
		// With Windows authentication the string carries neither user name nor password, even
		// though both are passed in.
		var connectionString = PostgreSetupHelper.BuildConnectionString("localhost", 5432, "ManicTimeCore", "ManicTimeUser", Password, useWindowsAuthentication: true);

		var builder = new NpgsqlConnectionStringBuilder(connectionString);
		Assert.Equal("ManicTimeCore", builder.Database);
		Assert.Null(builder.Username);
		Assert.Null(builder.Password);

		// A ';' or '=' in a typed value stays part of that value.
		builder = new NpgsqlConnectionStringBuilder(PostgreSetupHelper.BuildConnectionString("localhost", 5432, "Core;Reports", "ManicTimeUser", "pass;word=1"));
		Assert.Equal("Core;Reports", builder.Database);
		Assert.Equal("ManicTimeUser", builder.Username);
		Assert.Equal("pass;word=1", builder.Password);
	}
}

/*
 * Wizard page that points the server at PostgreSQL core and reporting databases that already
 * exist. The user enters a "host:port" server, the two database names, a user name and a password,
 * which the view hands over through SetSqlServerPassword. The validate command checks the inputs,
 * builds one connection string per database and opens each with Npgsql on a worker thread. The
 * strings are kept as tested only when both opens succeed. MoveNext requires a successful
 * validation, then writes provider, connection string and name for both databases into
 * CommonSetupHelper.ServerConfiguration, saving at once only on a fresh install. Changing either
 * database name resets validation to Unset, so strings built from old names are not written.
 */
using System;
using System.Data.Common;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.ServerWizard.CommonSettings;
using Oblatix.ManicTime.ServerWizard.Helpers;
using Oblatix.ManicTime.ServerWizard.Infrastructure;
using Oblatix.ManicTime.ServerWizard.Infrastructure.Ui;
using Oblatix.ManicTime.ServerWizard.ServerWizard.SqlSetup.CreateNew;
using Oblatix.ManicTime.ServerWizard.SetupLogs;
using Npgsql;

namespace Oblatix.ManicTime.ServerWizard.ServerWizard.PostgreSetup.AlreadyCreated
{
	
	public class PostgreSqlSetupAlreadyCreatedViewModel : WizardPage
	{
		private ObservableCollection<ServerDisplayItem> _serverList;
		private ServerDisplayItem _selectedServer;
		private string _selectedServerText;
		private string[] _authenticationOptions;
		private string _selectedAuthenticationOption;
		private bool _isServerListLoaded;
		/// <summary>
		/// The password is not a bound property; it lives only here, arrives through
		/// SetSqlServerPassword and is pushed back to the view on each attach.
		/// </summary>
		private string _sqlServerPassword;
		private string _sqlServerUsername;
		private string _databaseName;
		private string _reportDatabaseName;
		private bool _windowsAuthenticationWarningVisible;
		private TristateMessageStatus _tristateConnectionValidationStatus;

		/// <summary>
		/// Set only after a successful validation; ModifyConfigurationFile writes these strings
		/// rather than rebuilding them from the current fields.
		/// </summary>
		private string _testedCoreDatabaseConnectionString = null;
		private string _testedReportDatabaseConnectionString = null;

		public PostgreSqlSetupAlreadyCreatedViewModel(SetupLog setupLog)
		{
			SetupLog = setupLog;
			Action = MoveNext;
			Title = "PostgreSql Setup - Database already created";

			// Always executable; the validation itself reports missing or bad input through
			// ShowError.
			ValidateSqlServerConnectionCommand = new DelegateCommand(x => ValidateSqlServerConnection()) { CanExecute = true };
		}

		public DelegateCommand ValidateSqlServerConnectionCommand { get; private set; }

		/// <summary>
		/// List of server name items
		/// </summary>
		public ObservableCollection<ServerDisplayItem> ServerList
		{
			get { return _serverList; }
			set
			{
				if (_serverList == value)
					return;

				_serverList = value;
				OnPropertyChanged("ServerList");
			}
		}

		/// <summary>
		/// server list item selected
		/// </summary>
		public ServerDisplayItem SelectedServer
		{
			get { return _selectedServer; }
			set
			{
				// Compares by Key, so choosing another item with the same key, or null after null,
				// raises no change notification.
				if (_selectedServer?.Key == value?.Key)
					return;

				_selectedServer = value;
				OnPropertyChanged("SelectedServer");
			}
		}

		/// <summary>
		/// Free text from server items or the one selected from list
		/// </summary>
		public string SelectedServerText
		{
			get { return _selectedServerText; }
			set
			{
				if (_selectedServerText == value)
					return;

				_selectedServerText = value;
				OnPropertyChanged("SelectedServerText");
			}
		}

		/// <summary>
		/// Server choice that will be passed to the target
		/// </summary>
		public string GetServerChoice => SelectedServer?.Key ?? SelectedServerText;

		/// <summary>
		/// Authentications options
		/// </summary>
		public string[] AuthenticationOptions
		{
			get { return _authenticationOptions; }
			set
			{
				if (_authenticationOptions == value)
					return;

				_authenticationOptions = value;
				OnPropertyChanged("AuthenticationOptions");
			}
		}

		/// <summary>
		/// Authentication option selected
		/// </summary>
		public string SelectedAuthenticationOption
		{
			get { return _selectedAuthenticationOption; }
			set
			{
				if (_selectedAuthenticationOption == value)
					return;

				_selectedAuthenticationOption = value;

				OnPropertyChanged("SelectedAuthenticationOption");
				// IsWindowsAuthentication is computed from the selected option, so it is
				// re-announced whenever the option changes.
				OnPropertyChanged("IsWindowsAuthentication");
			}
		}

		/// <summary>
		/// Exact match against the first entry put into AuthenticationOptions; any other text
		/// counts as PostgreSQL authentication.
		/// </summary>
		public bool IsWindowsAuthentication
			=> SelectedAuthenticationOption == "Windows Authentication";

		/// <summary>
		/// True if the server list is loaded (use this with busy indicator not to show busy until the server list is loaded)
		/// </summary>
		public bool IsServerListLoaded
		{
			get { return _isServerListLoaded; }
			set
			{
				if (_isServerListLoaded == value)
					return;

				_isServerListLoaded = value;
				OnPropertyChanged("IsServerListLoaded");
			}
		}

		/// <summary>
		/// SQL server username
		/// </summary>
		public string SqlServerUsername
		{
			get { return _sqlServerUsername; }
			set
			{
				if (_sqlServerUsername == value)
					return;

				_sqlServerUsername = value;
				OnPropertyChanged("SqlServerUsername");
			}
		}

		/// <summary>
		/// Database name that will be checked if we are able to access it.
		/// </summary>
		public string DatabaseName
		{
			get { return _databaseName; }
			set
			{
				if (_databaseName == value)
					return;

				_databaseName = value;
				OnPropertyChanged("DatabaseName");
				// The tested connection strings hold the old name, so it must be validated again.
				TristateConnectionValidationStatus = TristateMessageStatus.Unset;
			}
		}

		/// <summary>
		/// Database name that will be checked if we are able to access it.
		/// </summary>
		public string ReportDatabaseName
		{
			get { return _reportDatabaseName; }
			set
			{
				if (_reportDatabaseName == value)
					return;

				_reportDatabaseName = value;
				OnPropertyChanged("ReportDatabaseName");
				// The tested connection strings hold the old name, so it must be validated again.
				TristateConnectionValidationStatus = TristateMessageStatus.Unset;
			}
		}


		/// <summary>
		/// True if the windows authentication warning should be visible
		/// </summary>
		public bool WindowsAuthenticationWarningVisible
		{
			get { return _windowsAuthenticationWarningVisible; }
			set
			{
				if (_windowsAuthenticationWarningVisible == value)
					return;

				_windowsAuthenticationWarningVisible = value;
				OnPropertyChanged("WindowsAuthenticationWarningVisible");
			}
		}

		/// <summary>
		/// Status if the connection test check mark or warning icon should be shown (null for hide completely)
		/// </summary>
		public TristateMessageStatus TristateConnectionValidationStatus
		{
			get { return _tristateConnectionValidationStatus; }
			set
			{
				if (_tristateConnectionValidationStatus == value)
					return;

				_tristateConnectionValidationStatus = value;
				OnPropertyChanged("TristateConnectionValidationStatus");
			}
		}

		/// <summary>
		/// Used as the page's Action: it blocks leaving until validation succeeded, then writes the
		/// configuration, clearing BusyText on both outcomes.
		/// </summary>
		private bool MoveNext()
		{
			// validate connection
			if (TristateConnectionValidationStatus != TristateMessageStatus.Success)
			{
				ShowError("Server connection has not been successfully validated yet");
				return false;
			}

			// modify configuration files
			BusyText = "Modifying configuration file";
			if (!ModifyConfigurationFile(CommonSetupHelper.IsUpgrade))
			{
				BusyText = null;
				return false;
			}

			BusyText = null;
			return true;
		}

		protected override void OnViewAttached(bool isReattached)
		{
			base.OnViewAttached(isReattached);

			if (HasMovedBackwards == false)
			{
				// The next page is chosen only when arriving forward: Migration for an upgrade,
				// database structure creation for a new install.
				SelectedNextPage = CommonSetupHelper.IsUpgrade ? ServerWizardPages.GetPage(Pages.Migration) : ServerWizardPages.GetPage(Pages.DatabaseStructureCreation);
			}

			if (isReattached == false)
			{
				// Defaults are filled in only on the first attach, so values the user edited
				// survive coming back to this page.
				AuthenticationOptions = new[] { "Windows Authentication", "PostgreSql Server Authentication" };
				SelectedAuthenticationOption = "PostgreSql Server Authentication";

				SelectedServerText = "localhost:5432";
				DatabaseName = "ManicTimeCore";
				ReportDatabaseName = "ManicTimeReports";
				SqlServerUsername = "ManicTimeUser";

				TristateConnectionValidationStatus = TristateMessageStatus.Unset;
			}

			// Once a password has been entered, it is written back into the view, since the view
			// does not keep it through the bound properties.
			if (_sqlServerPassword != null)
				InvokeView<IPostgreSqlSetupAlreadyCreatedView>(s => s.SetSqlServerPassword(_sqlServerPassword));
		}

		public void SetSqlServerPassword(string sqlServerPassword)
		{
			_sqlServerPassword = sqlServerPassword;
		}

		private async void ValidateSqlServerConnection()
		{
			WindowsAuthenticationWarningVisible = false;
			TristateConnectionValidationStatus = TristateMessageStatus.Working;

			BusyText = "Validating connection";

			// With Windows authentication the password and user name checks are skipped, and the
			// stored password, possibly null, is still passed to BuildConnectionString.
			var password = _sqlServerPassword;
			if (!IsWindowsAuthentication)
			{
				if (password == null || password.Length < 1)
				{
					ShowError("Password is too short.");
					TristateConnectionValidationStatus = TristateMessageStatus.Error;
					BusyText = null;
					return;
				}

				if (string.IsNullOrEmpty(SqlServerUsername))
				{
					ShowError("Username can't be empty.");
					TristateConnectionValidationStatus = TristateMessageStatus.Error;
					BusyText = null;
					return;
				}
			}

			// "(Loading)" is a placeholder server text and is rejected like an empty one.
			if (string.IsNullOrEmpty(SelectedServerText) || SelectedServerText == "(Loading)")
			{
				ShowError("Pick server.");
				TristateConnectionValidationStatus = TristateMessageStatus.Error;
				BusyText = null;
				return;
			}

			if (string.IsNullOrEmpty(DatabaseName))
			{
				ShowError("Enter core database name.");
				TristateConnectionValidationStatus = TristateMessageStatus.Error;
				BusyText = null;
				return;
			}

			if (string.IsNullOrEmpty(ReportDatabaseName))
			{
				ShowError("Enter report database name.");
				TristateConnectionValidationStatus = TristateMessageStatus.Error;
				BusyText = null;
				return;
			}

			// Empty parts are dropped, so "localhost:5433" gives server "localhost" and port 5433,
			// while "localhost" alone falls back to port 5432.
			var serverParts = SelectedServerText.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
			var server = serverParts[0];
			var port = serverParts.Length > 1 ? serverParts[1].AsInt32() : 5432;

			string coreDatabaseConnectionString = PostgreSetupHelper.BuildConnectionString(
				server, port, DatabaseName, SqlServerUsername, _sqlServerPassword, IsWindowsAuthentication);

			string reportDatabaseConnectionString = PostgreSetupHelper.BuildConnectionString(
				server, port, ReportDatabaseName, SqlServerUsername, _sqlServerPassword, IsWindowsAuthentication);

			SetupLog.WriteInfo("Validating connection to server '{0}' ...", SelectedServerText);
			// Starts as a cancellation error: if cancellation ends the wait before the test
			// finishes, this value is still non-null and the attempt is reported as failed.
			var testSqlServerConnectionExceptionResult = new Exception("Server connection test canceled");
			try
			{
				AllowsCurrentRunningTaskCancellation = true;

				var tcs = new TaskCompletionSource<bool>();
				var t = Task.Run(() =>
				{
					// The ?? chain opens the report database only when the core one opened, and it
					// keeps the first exception; null means both connections succeeded.
					testSqlServerConnectionExceptionResult =
						TestSqlServerConnection(coreDatabaseConnectionString)
						?? TestSqlServerConnection(reportDatabaseConnectionString);
				});
				// Cancelling the page's token completes tcs, so WhenAny returns on whichever comes
				// first, the test or the cancel; the registration is disposed once the wait ends.
				using (CancellationTokenSource.Token.Register(s => ((TaskCompletionSource<bool>) s)!.TrySetResult(true), tcs))
					await Task.WhenAny(t, tcs.Task);
			}
			finally
			{
				// Cancellation is allowed only while the connection test is awaited.
				AllowsCurrentRunningTaskCancellation = false;
			}

			if (testSqlServerConnectionExceptionResult != null)
			{
				TristateConnectionValidationStatus = TristateMessageStatus.Error;
				ShowError(testSqlServerConnectionExceptionResult);
				SetupLog.WriteError("Server connection failed");
				BusyText = null;
				return;
			}

			// With Windows authentication the warning is shown only after a successful validation.
			if (IsWindowsAuthentication)
				WindowsAuthenticationWarningVisible = true;

			TristateConnectionValidationStatus = TristateMessageStatus.Success;
			// The tested strings are stored only here, together with the Success status that
			// MoveNext checks.
			_testedCoreDatabaseConnectionString = coreDatabaseConnectionString;
			_testedReportDatabaseConnectionString = reportDatabaseConnectionString;
			BusyText = null;

			SetupLog.WriteInfo("Validation successful", DatabaseName);
		}

		/// <summary>
		/// Returns the exception instead of throwing, so the caller can chain tests with ??; null
		/// means the connection opened and was disposed.
		/// </summary>
		private Exception TestSqlServerConnection(string connectionString)
		{
			try
			{
				using (var connection = new NpgsqlConnection(connectionString))
				{
					connection.Open();
				}
			}
			catch (Exception ex)
			{
				return ex;
			}

			return null;
		}

		private bool ModifyConfigurationFile(bool isUpgrade)
		{
			try
			{
				// Each Update result is assigned back to ServerConfiguration, so every key builds
				// on the previous change.
				CommonSetupHelper.ServerConfiguration = CommonSetupHelper.ServerConfiguration.Update("database.provider", "PostgreSql");
				CommonSetupHelper.ServerConfiguration = CommonSetupHelper.ServerConfiguration.Update("database.connectionString", _testedCoreDatabaseConnectionString);
				CommonSetupHelper.ServerConfiguration = CommonSetupHelper.ServerConfiguration.Update("database.name", DatabaseName);

				CommonSetupHelper.ServerConfiguration = CommonSetupHelper.ServerConfiguration.Update("reporting.database.provider", "PostgreSql");
				CommonSetupHelper.ServerConfiguration = CommonSetupHelper.ServerConfiguration.Update("reporting.database.connectionString", _testedReportDatabaseConnectionString);
				CommonSetupHelper.ServerConfiguration = CommonSetupHelper.ServerConfiguration.Update("reporting.database.name", ReportDatabaseName);

				// On an upgrade the configuration is not saved here; the migration page saves it
				// after a successful migration.
				if (isUpgrade == false)
					CommonSetupHelper.SaveServerConfiguration();

				// Hides the password in the log: for "Host=h;Password=abc;" it logs
				// "Host=h;Password=***;". Anything after the password is dropped, and when
				// "Password=" is not found the string is logged unchanged.
				var passwordPosition = _testedCoreDatabaseConnectionString.LastIndexOf("Password=", StringComparison.InvariantCulture);
				SetupLog.WriteInfo("Set configuration entry [database.provider=\"PostgreSql\"]");
				SetupLog.WriteInfo("Set configuration entry [database.connectionString=\"{0}\"]", passwordPosition > 0 ? _testedCoreDatabaseConnectionString.Substring(0, passwordPosition + "Password=".Length) + "***;" : _testedCoreDatabaseConnectionString);
				SetupLog.WriteInfo("Set configuration entry [database.name=\"" + DatabaseName + "\"]");

				passwordPosition = _testedReportDatabaseConnectionString.LastIndexOf("Password=", StringComparison.InvariantCulture);
				SetupLog.WriteInfo("Set configuration entry [target.provider=\"PostgreSql\"]");
				SetupLog.WriteInfo("Set configuration entry [target.connectionString=\"{0}\"]", passwordPosition > 0 ? _testedReportDatabaseConnectionString.Substring(0, passwordPosition + "Password=".Length) + "***;" : _testedReportDatabaseConnectionString);
				SetupLog.WriteInfo("Set configuration entry [database.name=\"" + ReportDatabaseName + "\"]");
			}
			catch (Exception ex)
			{
				// Any failure while updating, saving or logging is shown and returns false, which
				// keeps MoveNext on this page.
				ShowError(ex);
				return false;
			}
			return true;
		}
	}
}

/*
 * Runs the wizard page that points the server at an existing SQL Server core database and report
 * database. On first attach it fills in defaults and awaits the server list from the shared
 * SqlDataPreloader. The validate command then signs in through SMO and checks both databases on
 * background threads. Any change to the server, sign-in, password or a database name sets the
 * validation status back to Unset, and MoveNext refuses to continue until it is Success. On
 * success, MoveNext writes both connection strings into CommonSetupHelper.ServerConfiguration and
 * saves it only outside an upgrade.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Oblatix.ManicTime.ServerWizard.CommonSettings;
using Oblatix.ManicTime.ServerWizard.Helpers;
using Oblatix.ManicTime.ServerWizard.Infrastructure;
using Oblatix.ManicTime.ServerWizard.Infrastructure.Ui;
using Oblatix.ManicTime.ServerWizard.ServerWizard.SqlSetup.CreateNew;
using Oblatix.ManicTime.ServerWizard.SetupLogs;
using Microsoft.SqlServer.Management.Common;

namespace Oblatix.ManicTime.ServerWizard.ServerWizard.SqlSetup.AlreadyCreated;

public class SqlSetupAlreadyCreatedViewModel : WizardPage
{
    #region Fields

    /// <summary>
    /// Picked from the injected preloaders in the constructor; OnViewAttached awaits its result to
    /// fill the server list.
    /// </summary>
    private readonly SqlDataPreloader _sqlDataPreloader;

    private ObservableCollection<ServerDisplayItem> _serverList;
    private ServerDisplayItem _selectedServer;
    private string _selectedServerText;
    private string[] _authenticationOptions;
    private string _selectedAuthenticationOption;
    private bool _isServerListLoaded;
    /// <summary>
    /// Set only through SetSqlServerPassword and null until the box first changes. Validation
    /// treats null as too short, and OnViewAttached skips refilling the box while it is null.
    /// </summary>
    private string _sqlServerPassword;
    private string _sqlServerUsername;
    private string _databaseName;
    private string _reportDatabaseName;
    private bool _windowsAuthenticationWarningVisible;
    /// <summary>
    /// Set to Working while ValidateSqlServerConnection runs, and to Error or Success when it ends.
    /// </summary>
    private TristateMessageStatus _tristateConnectionValidationStatus;

    #endregion

    #region Properties

    public DelegateCommand ValidateSqlServerConnectionCommand { get; private set; }

    /// <summary>
    /// Replaced only in OnViewAttached. Later edits use Clear and Add on the same collection, which
    /// raise collection events but not this property's change.
    /// </summary>
    public ObservableCollection<ServerDisplayItem> ServerList
    {
        get => _serverList;
        set
        {
            if (_serverList == value) return;
            _serverList = value;
            OnPropertyChanged(nameof(ServerList));
        }
    }

    public ServerDisplayItem SelectedServer
    {
        get => _selectedServer;
        set
        {
            // Items compare by Key, so another item with the same Key, or null replacing null,
            // neither raises a change nor resets validation.
            if (_selectedServer?.Key == value?.Key) return;
            _selectedServer = value;
            OnPropertyChanged(nameof(SelectedServer));
            TristateConnectionValidationStatus = TristateMessageStatus.Unset;
        }
    }

    public string SelectedServerText
    {
        get => _selectedServerText;
        set
        {
            if (_selectedServerText == value) return;
            _selectedServerText = value;
            OnPropertyChanged(nameof(SelectedServerText));
            TristateConnectionValidationStatus = TristateMessageStatus.Unset;
        }
    }

    /// <summary>
    /// The selected item's Key wins, and the typed text is used only when nothing is selected. For
    /// example, SelectedServer null with the text "db01" gives "db01".
    /// </summary>
    public string GetServerChoice => SelectedServer?.Key ?? SelectedServerText;

    public string[] AuthenticationOptions
    {
        get => _authenticationOptions;
        set
        {
            if (_authenticationOptions == value) return;
            _authenticationOptions = value;
            OnPropertyChanged(nameof(AuthenticationOptions));
        }
    }

    public string SelectedAuthenticationOption
    {
        get => _selectedAuthenticationOption;
        set
        {
            if (_selectedAuthenticationOption == value) return;
            _selectedAuthenticationOption = value;
            OnPropertyChanged(nameof(SelectedAuthenticationOption));
            // IsWindowsAuthentication is computed from this option, so its change is raised here
            // too.
            OnPropertyChanged(nameof(IsWindowsAuthentication));
            TristateConnectionValidationStatus = TristateMessageStatus.Unset;
        }
    }

    /// <summary>
    /// Matches the exact option text set in OnViewAttached; any other value, including null, means
    /// SQL Server sign-in.
    /// </summary>
    public bool IsWindowsAuthentication => SelectedAuthenticationOption == "Windows Authentication";

    /// <summary>
    /// Set to false while the preloader is awaited, and stays false if loading throws.
    /// </summary>
    public bool IsServerListLoaded
    {
        get => _isServerListLoaded;
        set
        {
            if (_isServerListLoaded == value) return;
            _isServerListLoaded = value;
            OnPropertyChanged(nameof(IsServerListLoaded));
        }
    }

    public string SqlServerUsername
    {
        get => _sqlServerUsername;
        set
        {
            if (_sqlServerUsername == value) return;
            _sqlServerUsername = value;
            OnPropertyChanged(nameof(SqlServerUsername));
            TristateConnectionValidationStatus = TristateMessageStatus.Unset;
        }
    }

    public string DatabaseName
    {
        get => _databaseName;
        set
        {
            if (_databaseName == value) return;
            _databaseName = value;
            OnPropertyChanged(nameof(DatabaseName));
            TristateConnectionValidationStatus = TristateMessageStatus.Unset;
        }
    }

    public string ReportDatabaseName
    {
        get => _reportDatabaseName;
        set
        {
            if (_reportDatabaseName == value) return;
            _reportDatabaseName = value;
            OnPropertyChanged(nameof(ReportDatabaseName));
            TristateConnectionValidationStatus = TristateMessageStatus.Unset;
        }
    }

    /// <summary>
    /// Hidden at the start of each validation and shown only after one succeeds under Windows
    /// sign-in.
    /// </summary>
    public bool WindowsAuthenticationWarningVisible
    {
        get => _windowsAuthenticationWarningVisible;
        set
        {
            if (_windowsAuthenticationWarningVisible == value) return;
            _windowsAuthenticationWarningVisible = value;
            OnPropertyChanged(nameof(WindowsAuthenticationWarningVisible));
        }
    }

    /// <summary>
    /// Set back to Unset when the server, the sign-in or a database name changes, so only
    /// validated values are saved.
    /// </summary>
    public TristateMessageStatus TristateConnectionValidationStatus
    {
        get => _tristateConnectionValidationStatus;
        set
        {
            if (_tristateConnectionValidationStatus == value) return;
            _tristateConnectionValidationStatus = value;
            OnPropertyChanged(nameof(TristateConnectionValidationStatus));
        }
    }

    #endregion

    #region Constructors

    public SqlSetupAlreadyCreatedViewModel(SetupLog setupLog, IDataPreloader[] preloaders)
    {
        // Single throws unless exactly one preloader has exactly the type SqlDataPreloader.
        // GetType is compared for equality, so a subclass does not match.
        _sqlDataPreloader = preloaders.Single(x => x.GetType() == typeof(SqlDataPreloader)) as SqlDataPreloader;
        SetupLog = setupLog;
        Action = MoveNext;
        Title = "MsSql Setup - Database already created";

        // CanExecute is set once to true and is not changed anywhere in this class.
        ValidateSqlServerConnectionCommand = new DelegateCommand(x =>
        {
            ValidateSqlServerConnection();
        })
        {
            CanExecute = true
        };
    }

    #endregion

    #region Methods

    /// <summary>
    /// Continues only after a successful validation and a successful configuration update, and
    /// clears BusyText on both paths out of the update.
    /// </summary>
    private bool MoveNext()
    {
        if (TristateConnectionValidationStatus != TristateMessageStatus.Success)
        {
            ShowError("Server connection has not been successfully validated yet");
            return false;
        }

        BusyText = "Modifying configuration file";
        // IsUpgrade is passed through so that the configuration is not saved during an upgrade.
        if (!ModifyConfigurationFile(CommonSetupHelper.IsUpgrade))
        {
            BusyText = null;
            return false;
        }

        BusyText = null;
        return true;
    }
    
    /// <summary>
    /// Because the method is async void, it returns to its caller at the first await, and the
    /// "(Loading)" placeholder stays visible until the preloader finishes.
    /// </summary>
    protected override async void OnViewAttached(bool isReattached)
    {
        base.OnViewAttached(isReattached);

        // When HasMovedBackwards is set, the next page, the defaults and the server list are all
        // left as they were.
        if (!HasMovedBackwards)
        {
            // An upgrade goes on to Migration, and a fresh setup goes to
            // DatabaseStructureCreation.
            SelectedNextPage = CommonSetupHelper.IsUpgrade ? ServerWizardPages.GetPage(Pages.Migration) : ServerWizardPages.GetPage(Pages.DatabaseStructureCreation);
        }

        if (!HasMovedBackwards)
        {
            // Each of these setters also resets validation to Unset.
            AuthenticationOptions = new[] { "Windows Authentication", "SQL Server Authentication" };
            SelectedAuthenticationOption = "SQL Server Authentication";
            DatabaseName = "ManicTimeCore";
            ReportDatabaseName = "ManicTimeReports";
            SqlServerUsername = "ManicTimeUser";

            IsServerListLoaded = false;
            SetupLog.WriteInfo("Loading available server list ...");
            // A single placeholder item is shown and selected while the preloader runs.
            ServerList = new ObservableCollection<ServerDisplayItem>
            {
                new("(Loading)", string.Empty),
            };
            SelectedServer = ServerList.LastOrDefault();

            IEnumerable<DataRow> list;
            try
            {
                // The cast sits inside the try, so a result that is not an
                // EnumerableRowCollection<DataRow> is shown as an error like any other failure.
                // The placeholder then stays in the list, and IsServerListLoaded stays false.
                list = (EnumerableRowCollection<DataRow>)await _sqlDataPreloader.AwaitResult();
            }
            catch (Exception e)
            {
                ShowError(e);
                return;
            }

            // A null or empty result falls back to two local choices, "." and ".\SQLEXPRESS", and
            // the last one is selected.
            if (list == null || list.Any() != true)
            {
                ServerList.Clear();
                ServerList.Add(new ServerDisplayItem(". (local, SQL default instance)", "."));
                ServerList.Add(new ServerDisplayItem(@".\SQLEXPRESS (local, sql name SQLEXPRESS)", @".\SQLEXPRESS"));
                SelectedServer = ServerList.LastOrDefault();

                IsServerListLoaded = true;
                SetupLog.WriteInfo("Loading servers found no matches");
            }
            else
            {
                // Only each row's first column is used; because of "as", a value that is not a
                // string becomes null.
                IEnumerable<string> servers = list.Select(s => s[0] as string);

                ServerList.Clear();
                servers.Each(s => ServerList.Add(new ServerDisplayItem(s, s)));
                // The last server from the preloader is preselected; for example, with three rows
                // the third is chosen.
                SelectedServer = ServerList.LastOrDefault();

                IsServerListLoaded = true;
                SetupLog.WriteInfo("Loading completed");
            }

            // Leaves the page unvalidated once the defaults and the list are in place.
            TristateConnectionValidationStatus = TristateMessageStatus.Unset;
        }

        // Runs on every attach, backward moves included. When the view sets the box, its
        // PasswordChanged handler hands the same value back, and SetSqlServerPassword ignores it,
        // so the validation status stays as it was.
        if (_sqlServerPassword != null)
            InvokeView<ISqlSetupAlreadyCreatedView>(s => s?.SetSqlServerPassword(_sqlServerPassword));
    }

    /// <summary>
    /// The box hands in each change; the same password put back into it keeps the validation.
    /// </summary>
    public void SetSqlServerPassword(string sqlServerPassword)
    {
        if (_sqlServerPassword == sqlServerPassword) return;
        _sqlServerPassword = sqlServerPassword;
        TristateConnectionValidationStatus = TristateMessageStatus.Unset;
    }

    /// <summary>
    /// Checks the inputs in a fixed order and reports only the first failure: password and username
    /// (SQL sign-in only), server text, core name, then report name. Each failure sets Error and
    /// clears BusyText before it returns.
    /// </summary>
    private async void ValidateSqlServerConnection()
    {
        WindowsAuthenticationWarningVisible = false;
        TristateConnectionValidationStatus = TristateMessageStatus.Working;

        BusyText = "Validating connection";
        var password = _sqlServerPassword;
        if (!IsWindowsAuthentication)
        {
            // A null password counts as too short; for example, 7 characters fail and 8 pass.
            if (password == null || password.Length < 8)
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

        // Checks the typed text rather than GetServerChoice, and rejects empty text and the
        // placeholder caption.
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

        // Declared outside the try so that the finally can disconnect any connection made inside
        // it.
        Microsoft.SqlServer.Management.Smo.Server server = null;
        try
        {
            var serverName = GetServerChoice;
            // NoAutoDisconnect on a non-pooled connection keeps one connection open across both
            // database checks until the finally closes it.
            server = new Microsoft.SqlServer.Management.Smo.Server(new ServerConnection(serverName)
            {
                AutoDisconnectMode = AutoDisconnectMode.NoAutoDisconnect,
                NonPooledConnection = true
            });

            if (!IsWindowsAuthentication)
            {
                // LoginSecure false switches SMO from Windows sign-in to the given login.
                server.ConnectionContext.LoginSecure = false;
                server.ConnectionContext.Login = SqlServerUsername;
                server.ConnectionContext.Password = _sqlServerPassword;
            }

            SetupLog.WriteInfo("Validating connection to server '{0}' ...", server.ConnectionContext.ServerInstance);
            SetupLog.WriteInfo("Validating connection to database '{0}' ...", DatabaseName);
            // Each check runs on a thread-pool thread. The core database is checked first, and a
            // failure skips the report check. Early returns still pass through finally, which
            // closes the connection and clears BusyText, but the success log below is skipped.
            if (await Task.Run(() => !VerifyDatabase(server, DatabaseName)))
            {
                TristateConnectionValidationStatus = TristateMessageStatus.Error;
                return;
            }
            
            SetupLog.WriteInfo("Validating connection to database '{0}' ...", ReportDatabaseName);
            if (await Task.Run(() => !VerifyDatabase(server, ReportDatabaseName)))
            {
                TristateConnectionValidationStatus = TristateMessageStatus.Error;
                return;
            }

            if (IsWindowsAuthentication)
            {
                WindowsAuthenticationWarningVisible = true;
            }
            TristateConnectionValidationStatus = TristateMessageStatus.Success;
        }
        finally
        {
            server?.ConnectionContext.Disconnect();
            BusyText = null;
        }

        // Reached only when both databases passed.
        SetupLog.WriteInfo("Validation successful", DatabaseName);
    }

    /// <summary>
    /// Returns false and shows an error when dbName is not in server.Databases or when running
    /// "select db_name()" in it throws. Any exception, including a failed connection, is caught
    /// here rather than reaching the caller.
    /// </summary>
    private bool VerifyDatabase(Microsoft.SqlServer.Management.Smo.Server server, string dbName)
    {
        try
        {
            var database = server.Databases[dbName];
            if (database == null)
            {
                ShowError("Database does not exist");
                return false;
            }
            database.ExecuteWithResults("select db_name()");
        }
        catch (Exception e)
        {
            ShowError(e);
            return false;
        }
        
        return true;
    }

    /// <summary>
    /// Writes the provider, connection string and name for both the core and report databases into
    /// CommonSetupHelper.ServerConfiguration. It returns false and shows the error if any step
    /// throws.
    /// </summary>
    private bool ModifyConfigurationFile(bool isUpgrade)
    {
        // Both strings use the same server and credentials and differ only in the database name;
        // typed values are quoted where needed, so a ';' or '=' in them cannot end the value.
        var targetConnectionString = IsWindowsAuthentication
            ? $"Server={GetServerChoice.AsConnectionStringValue()}; Database={DatabaseName.AsConnectionStringValue()}; Trusted_Connection=True; TrustServerCertificate=True"
            : $"Server={GetServerChoice.AsConnectionStringValue()}; Database={DatabaseName.AsConnectionStringValue()}; User Id={SqlServerUsername.AsConnectionStringValue()}; Password={_sqlServerPassword.AsConnectionStringValue()}; TrustServerCertificate=True";
        var reportingConnectionString = IsWindowsAuthentication
            ? $"Server={GetServerChoice.AsConnectionStringValue()}; Database={ReportDatabaseName.AsConnectionStringValue()}; Trusted_Connection=True; TrustServerCertificate=True"
            : $"Server={GetServerChoice.AsConnectionStringValue()}; Database={ReportDatabaseName.AsConnectionStringValue()}; User Id={SqlServerUsername.AsConnectionStringValue()}; Password={_sqlServerPassword.AsConnectionStringValue()}; TrustServerCertificate=True";

        // The same provider name is written for core and reporting.
        var provider = "MsSql";

        try
        {
            // Each Update result is assigned back before the next call, so if a later call throws,
            // the entries already updated stay in place.
            CommonSetupHelper.ServerConfiguration = CommonSetupHelper.ServerConfiguration.Update("database.provider", provider);
            CommonSetupHelper.ServerConfiguration = CommonSetupHelper.ServerConfiguration.Update("database.connectionString", targetConnectionString);
            CommonSetupHelper.ServerConfiguration = CommonSetupHelper.ServerConfiguration.Update("database.name", DatabaseName);

            CommonSetupHelper.ServerConfiguration = CommonSetupHelper.ServerConfiguration.Update("reporting.database.provider", provider);
            CommonSetupHelper.ServerConfiguration = CommonSetupHelper.ServerConfiguration.Update("reporting.database.connectionString", reportingConnectionString);
            CommonSetupHelper.ServerConfiguration = CommonSetupHelper.ServerConfiguration.Update("reporting.database.name", ReportDatabaseName);

            // During an upgrade the updated configuration is kept but not saved here.
            if (!isUpgrade)
            {
                CommonSetupHelper.SaveServerConfiguration();
            }

            // The log masks everything after the last "Password=" with "***;". For example,
            // "...User Id=u; Password=pw; TrustServerCertificate=True" is logged as "...User Id=u;
            // Password=***;". A Windows sign-in string has no "Password=" (position -1) and is
            // logged whole.
            var passwordPosition = targetConnectionString.LastIndexOf("Password=", StringComparison.InvariantCulture);
            SetupLog.WriteInfo("Set configuration entry [database.provider=\"MsSql\"]");
            SetupLog.WriteInfo("Set configuration entry [database.connectionString=\"{0}\"]", passwordPosition > 0 ? targetConnectionString.Substring(0, passwordPosition + "Password=".Length) + @"***;" : targetConnectionString);
            SetupLog.WriteInfo(@"Set configuration entry [database.name=""" + DatabaseName + @"""]");

            passwordPosition = reportingConnectionString.LastIndexOf("Password=", StringComparison.InvariantCulture);
            SetupLog.WriteInfo("Set configuration entry [target.provider=\"MsSql\"]");
            SetupLog.WriteInfo("Set configuration entry [target.connectionString=\"{0}\"]", passwordPosition > 0 ? reportingConnectionString.Substring(0, passwordPosition + "Password=".Length) + @"***;" : reportingConnectionString);
            SetupLog.WriteInfo(@"Set configuration entry [database.name=""" + ReportDatabaseName + @"""]");
        }
        catch (Exception e)
        {
            ShowError(e);
            return false;
        }

        return true;
    }

    #endregion
}

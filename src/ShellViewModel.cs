/*
 * The root view model, built by the container with every wizard page and all preloaders injected.
 * Its constructor sets up the application log in the temp folder, records startup info, and
 * applies default CommonSetupHelper state. It then picks the wizard mode from the command line.
 * Next it sets each page's AvailableNextPages and hands the ordered page array to the shared
 * ServerWizardViewModel. In MsiUpgrade mode only two pages exist, database structure creation and
 * then final; otherwise the preloaders start and fifteen pages are registered, beginning with
 * feature selection. Detaching the view writes shutdown info to the log.
 */
using System;
using System.IO;
using System.Linq;
using Oblatix.ManicTime.ServerWizard.CommonSettings;
using Oblatix.ManicTime.ServerWizard.Infrastructure.Logging;
using Oblatix.ManicTime.ServerWizard.Infrastructure.Logging.LogEntries;
using Oblatix.ManicTime.ServerWizard.Infrastructure.Settings;
using Oblatix.ManicTime.ServerWizard.Infrastructure.Ui;
using Oblatix.ManicTime.ServerWizard.ServerWizard;
using Oblatix.ManicTime.ServerWizard.ServerWizard.AuthenticationSetup;
using Oblatix.ManicTime.ServerWizard.ServerWizard.DatabaseStructureCreation;
using Oblatix.ManicTime.ServerWizard.ServerWizard.FeatureSelection;
using Oblatix.ManicTime.ServerWizard.ServerWizard.Final;
using Oblatix.ManicTime.ServerWizard.ServerWizard.FirewallSetup;
using Oblatix.ManicTime.ServerWizard.ServerWizard.HttpsSetup;
using Oblatix.ManicTime.ServerWizard.ServerWizard.Initial;
using Oblatix.ManicTime.ServerWizard.ServerWizard.Migration;
using Oblatix.ManicTime.ServerWizard.ServerWizard.PostgreSetup.AlreadyCreated;
using Oblatix.ManicTime.ServerWizard.ServerWizard.PostgreSetup.CreateNew;
using Oblatix.ManicTime.ServerWizard.ServerWizard.PostgreSetup.CreateNew.DatabaseCredentials;
using Oblatix.ManicTime.ServerWizard.ServerWizard.ServerShutdownNotification;
using Oblatix.ManicTime.ServerWizard.ServerWizard.SqlSetup.AlreadyCreated;
using Oblatix.ManicTime.ServerWizard.ServerWizard.SqlSetup.CreateNew;
using Oblatix.ManicTime.ServerWizard.ServerWizard.SqlSetup.CreateNew.DatabaseCredentials;

namespace Oblatix.ManicTime.ServerWizard;

public class ShellViewModel : ViewModel
{
    public SetupLogs.SetupLog SetupLog { get; set; }
    public ServerWizard.ServerWizardViewModel ServerWizardViewModel { get; set; }

    public ShellViewModel(ServerWizard.ServerWizardViewModel serverWizardViewModel,
        SetupLogs.SetupLog setupLog,
        FeatureSelectionViewModel featureSelectionViewModel,
        InitialViewModel initialViewModel,
        SqlSetupAlreadyCreatedViewModel sqlSetupAlreadyCreatedViewModel,
        SqlSetupCreateNewViewModel sqlSetupCreateNewViewModel,
        SqlSetupCredentialsViewModel sqlSetupCredentialsViewModel,
        ServerShutdownNotificationViewModel serverShutdownNotificationViewModel,
        PostgreSqlSetupAlreadyCreatedViewModel postgreSqlSetupAlreadyCreatedViewModel,
        PostgreSqlSetupCreateNewViewModel postgreSqlSetupCreateNewViewModel,
        PostgreSqlSetupCredentialsViewModel postgreSqlSetupCredentialsViewModel,
        DatabaseStructureCreationViewModel databaseStructureCreationViewModel,
        MigrationViewModel migrationViewModel,
        AuthenticationSetupViewModel authenticationSetupViewModel,
        HttpsSetupViewModel httpsSetupViewModel,
        FirewallSetupViewModel firewallSetupViewModel,
        FinalViewModel finalViewModel,
        IDataPreloader[] preloaders)
    {
        // The log file is %TEMP%\ManicTime\Server\Logs\Wizard.log, at Info level. It is
        // initialised before the startup info below is written.
        ApplicationLog.Initialize(Path.Combine(Path.GetTempPath(), "ManicTime", "Server", "Logs", "Wizard.log"), LogEntryType.Info);

        SystemInfo.Current = new WindowsSystemInfo(null, null, new Version(1, 0));

        ApplicationLog.WriteStartupInfo();

        SetupLog = setupLog;

        // These defaults apply first, so the mode stays Regular unless the check below finds the
        // upgrade argument.
        CommonSetupHelper.SourceManicTimeServerDirectory = CommonSetupHelper.TargetManicTimeServerDirectory;
        CommonSetupHelper.SelectedWizardMode             = WizardMode.Regular;

        var args = Environment.GetCommandLineArgs();
        // Contains on the argument array compares exact, case-sensitive strings. A launch such as
        // "Wizard.exe msiupgrade" selects the two-page upgrade flow.
        if (args.Any() && args.Contains("msiupgrade"))
        {
            CommonSetupHelper.SelectedWizardMode = WizardMode.MsiUpgrade;
        }

        var pages = new System.Collections.Generic.List<WizardPage>();

        if (CommonSetupHelper.SelectedWizardMode == WizardMode.MsiUpgrade)
        {
            // The feature selection page is not added in this mode, yet its file check still runs
            // before the configuration is read.
            featureSelectionViewModel.CheckForManicTimeServerFiles();

            // The configuration is parsed from the new server configuration file when it exists;
            // otherwise an empty settings object is used. Parse errors go to the application log.
            CommonSetupHelper.ServerConfiguration =
                File.Exists(CommonSetupHelper.SourceNewServerConfigurationPath)
                    ? new DynamicSettings(File.ReadAllText(CommonSetupHelper.SourceNewServerConfigurationPath),
                        err => ApplicationLog.WriteError(err))
                    : new DynamicSettings(err => ApplicationLog.WriteError(err));

            // The structure page becomes the first page, patches the SQL Server connection string,
            // and can only move on to the final page.
            databaseStructureCreationViewModel.ShouldPatchMsSqlConnectionString = true;
            databaseStructureCreationViewModel.AvailableNextPages                = new[] { typeof(FinalViewModel) };
            databaseStructureCreationViewModel.IsInitialPage                     = true;
            pages.Add(databaseStructureCreationViewModel);

            // The final page has no next pages in either mode.
            finalViewModel.AvailableNextPages = null;
            pages.Add(finalViewModel);
        }
        else
        {
            // Preloaders start only in regular mode, here in the constructor, so their loading
            // runs in the background while the early pages are shown.
            foreach (var preloader in preloaders)
            {
                preloader.StartLoading();
            }

            // Feature selection can branch to the initial page, the server shutdown notice, or
            // straight to database structure creation.
            featureSelectionViewModel.AvailableNextPages = new[] { typeof(InitialViewModel), typeof(ServerShutdownNotificationViewModel), typeof(DatabaseStructureCreationViewModel) };
            serverShutdownNotificationViewModel.AvailableNextPages = new[] { typeof(InitialViewModel), typeof(MigrationViewModel) };

            pages.Add(featureSelectionViewModel);
            pages.Add(serverShutdownNotificationViewModel);
            // The initial page chooses between an existing or new SQL Server or PostgreSQL
            // database, or goes directly to migration or structure creation.
            initialViewModel.AvailableNextPages = new[] { typeof(MigrationViewModel), typeof(DatabaseStructureCreationViewModel), typeof(SqlSetupAlreadyCreatedViewModel), typeof(SqlSetupCreateNewViewModel), typeof(PostgreSqlSetupAlreadyCreatedViewModel), typeof(PostgreSqlSetupCreateNewViewModel) };
            pages.Add(initialViewModel);

            sqlSetupAlreadyCreatedViewModel.AvailableNextPages = new[] { typeof(MigrationViewModel), typeof(DatabaseStructureCreationViewModel)  };
            pages.Add(sqlSetupAlreadyCreatedViewModel);
            // The create-new pages lead only to their credentials pages, which then rejoin the
            // existing-database paths at migration or structure creation.
            sqlSetupCreateNewViewModel.AvailableNextPages = new[] { typeof(SqlSetupCredentialsViewModel) };
            pages.Add(sqlSetupCreateNewViewModel);

            sqlSetupCredentialsViewModel.AvailableNextPages = new[] { typeof(MigrationViewModel), typeof(DatabaseStructureCreationViewModel)  };
            pages.Add(sqlSetupCredentialsViewModel);

            postgreSqlSetupCreateNewViewModel.AvailableNextPages = new[] { typeof(PostgreSqlSetupCredentialsViewModel) };
            pages.Add(postgreSqlSetupCreateNewViewModel);

            postgreSqlSetupAlreadyCreatedViewModel.AvailableNextPages = new[] { typeof(MigrationViewModel), typeof(DatabaseStructureCreationViewModel)  };
            pages.Add(postgreSqlSetupAlreadyCreatedViewModel);

            postgreSqlSetupCredentialsViewModel.AvailableNextPages = new[] { typeof(MigrationViewModel), typeof(DatabaseStructureCreationViewModel) };
            pages.Add(postgreSqlSetupCredentialsViewModel);

            migrationViewModel.AvailableNextPages = new[] { typeof(DatabaseStructureCreationViewModel) };
            pages.Add(migrationViewModel);

            // After structure creation the wizard either finishes, or continues through
            // authentication, then firewall, then HTTPS, then final.
            databaseStructureCreationViewModel.AvailableNextPages = new[] { typeof(AuthenticationSetupViewModel), typeof(FinalViewModel) };
            pages.Add(databaseStructureCreationViewModel);

            authenticationSetupViewModel.AvailableNextPages = new[] { typeof(FirewallSetupViewModel) };
            pages.Add(authenticationSetupViewModel);

            firewallSetupViewModel.AvailableNextPages = new[] { typeof(HttpsSetupViewModel) };
            pages.Add(firewallSetupViewModel);

            httpsSetupViewModel.AvailableNextPages = new[] { typeof(FinalViewModel) };
            pages.Add(httpsSetupViewModel);

            finalViewModel.AvailableNextPages = null;
            pages.Add(finalViewModel);

        }

        // The array keeps insertion order, so the first page added in each mode comes first.
        serverWizardViewModel.WizardPages = pages.ToArray();
    }

    protected override void OnViewDetached()
    {
        // Shutdown info is logged before the base class handles the detach.
        ApplicationLog.WriteShutdownInfo();

        base.OnViewDetached();
    }
}

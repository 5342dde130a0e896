/*
 * Static lookup from the Pages enum to the view model type for each wizard page, filled once by
 * the static constructor.
 */
using System;
using System.Collections.Generic;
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

namespace Oblatix.ManicTime.ServerWizard.ServerWizard;

public static class ServerWizardPages
{
    /// <summary>
    /// Holds fifteen entries. These are the same view model types that ShellViewModel wires
    /// together through AvailableNextPages.
    /// </summary>
    private static readonly Dictionary<Pages, Type> PagesToType;

    static ServerWizardPages()
    {
        // Runs once, before the first call to GetPage. Every key here must be unique, or the
        // collection initializer throws and the type fails to initialise.
        PagesToType = new Dictionary<Pages, Type>
        {
            { Pages.FeatureSelection, typeof(FeatureSelectionViewModel) },
            { Pages.ServerShutdown, typeof(ServerShutdownNotificationViewModel) },
            { Pages.InitialPage, typeof(InitialViewModel) },
            { Pages.SqlSetupCreateNew, typeof(SqlSetupCreateNewViewModel) },
            { Pages.SqlSetupCredentials, typeof(SqlSetupCredentialsViewModel) },
            { Pages.SqlSetupAlreadyCreated, typeof(SqlSetupAlreadyCreatedViewModel) },
            { Pages.PostgreSqlSetupCreateNew, typeof(PostgreSqlSetupCreateNewViewModel) },
            { Pages.PostgreSqlSetupCredentials, typeof(PostgreSqlSetupCredentialsViewModel) },
            { Pages.PostgreSqlSetupAlreadyCreated, typeof(PostgreSqlSetupAlreadyCreatedViewModel) },
            { Pages.DatabaseStructureCreation, typeof(DatabaseStructureCreationViewModel) },
            { Pages.Migration, typeof(MigrationViewModel) },
            { Pages.AuthenticationSetup, typeof(AuthenticationSetupViewModel) },
            { Pages.HttpsSetup, typeof(HttpsSetupViewModel) },
            { Pages.FirewallSetup, typeof(FirewallSetupViewModel) },
            { Pages.FinalPage, typeof(FinalViewModel) }
        };
    }

    public static Type GetPage(Pages page)
    {
        // Uses the indexer, so an enum value without an entry throws KeyNotFoundException rather
        // than returning null. For example, GetPage(Pages.Migration) returns
        // typeof(MigrationViewModel).
        return PagesToType[page];
    }
}

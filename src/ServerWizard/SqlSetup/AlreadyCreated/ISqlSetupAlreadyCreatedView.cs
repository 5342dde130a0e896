/*
 * Lets the SQL Server existing-database view model write a password into its view.
 */
namespace Oblatix.ManicTime.ServerWizard.ServerWizard.SqlSetup.AlreadyCreated;

public interface ISqlSetupAlreadyCreatedView
{
    void SetSqlServerPassword(string password);
}

/*
 * Lets a view model push a saved password back into its view's password field.
 */
namespace Oblatix.ManicTime.ServerWizard.ServerWizard.PostgreSetup.AlreadyCreated
{
	public interface IPostgreSqlSetupAlreadyCreatedView
	{
		void SetSqlServerPassword(string password);
	}
}

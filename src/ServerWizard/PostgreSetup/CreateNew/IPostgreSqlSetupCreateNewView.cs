/*
 * Lets the create-new page's view model refill the password box when the page is shown again.
 */
namespace Oblatix.ManicTime.ServerWizard.ServerWizard.PostgreSetup.CreateNew;

public interface IPostgreSqlSetupCreateNewView
{
	void SetSqlServerPassword(string password);
}

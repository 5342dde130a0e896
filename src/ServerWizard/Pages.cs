namespace Oblatix.ManicTime.ServerWizard.ServerWizard;

public enum Pages
{
	FeatureSelection,
	ServerShutdown,
	InitialPage,
	SqlSetupCreateNew,
	SqlSetupCredentials,
	SqlSetupAlreadyCreated,
	PostgreSqlSetupCreateNew,
	PostgreSqlSetupCredentials,
	PostgreSqlSetupAlreadyCreated,
	DatabaseStructureCreation,
	Migration,
	AuthenticationSetup,
	HttpsSetup,
	FirewallSetup,
	FinalPage,

	// Other names of the pages the server shutdown notice leads to.
	Greetings = InitialPage,
	V2UpgradeFinish = Migration
}

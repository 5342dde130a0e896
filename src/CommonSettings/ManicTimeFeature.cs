/*
 * Lists the features the wizard can set up; Server is the only one.
 */
namespace Oblatix.ManicTime.ServerWizard.CommonSettings;

public enum ManicTimeFeature
{
	Server
}

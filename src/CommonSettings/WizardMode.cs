/*
 * Run mode; in MsiUpgrade the database page goes straight to the final page.
 */
namespace Oblatix.ManicTime.ServerWizard.CommonSettings;

public enum WizardMode
{
	Regular,
	MsiUpgrade
}

namespace Oblatix.ManicTime.ServerWizard.CommonSettings;

/// <summary>
/// State of a check or step as a page shows it: not started, running, passed or failed.
/// </summary>
public enum TristateMessageStatus
{
	Unset,
	Working,
	Success,
	Error
}

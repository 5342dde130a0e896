using System.IO;
using Oblatix.ManicTime.ServerWizard.CommonSettings;
using Oblatix.ManicTime.ServerWizard.Infrastructure.Logging;
using Oblatix.ManicTime.ServerWizard.Infrastructure.Settings;
using Oblatix.ManicTime.ServerWizard.SetupLogs;

namespace Oblatix.ManicTime.ServerWizard.ServerWizard.FeatureSelection;

/// <summary>
/// First page of a regular run. Leaving it reads the server configuration and goes on to the
/// shutdown notice when a server is installed in the source directory, else to the initial page.
/// </summary>
public class FeatureSelectionViewModel : WizardPage
{
	public FeatureSelectionViewModel(SetupLog setupLog)
	{
		SetupLog = setupLog;
		IsInitialPage = true;
		Action = MoveNext;
		Title = "ManicTime Server Setup";
		SelectedNextPage = ServerWizardPages.GetPage(Pages.InitialPage);
	}

	/// <summary>
	/// An upgrade is a source directory that holds the server's configuration, old or new.
	/// </summary>
	public void CheckForManicTimeServerFiles()
	{
		CommonSetupHelper.IsUpgrade = CommonSetupHelper.OldConfigurationFile(CommonSetupHelper.SourceConfigDir) != null
		                              || File.Exists(CommonSetupHelper.SourceNewServerConfigurationPath);
	}

	private bool MoveNext()
	{
		CheckForManicTimeServerFiles();

		CommonSetupHelper.ServerConfiguration =
			File.Exists(CommonSetupHelper.SourceNewServerConfigurationPath)
				? new DynamicSettings(File.ReadAllText(CommonSetupHelper.SourceNewServerConfigurationPath),
					err => ApplicationLog.WriteError(err))
				: new DynamicSettings(err => ApplicationLog.WriteError(err));

		SelectedNextPage = ServerWizardPages.GetPage(CommonSetupHelper.IsUpgrade ? Pages.ServerShutdown : Pages.InitialPage);
		return true;
	}
}

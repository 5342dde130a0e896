using System.Linq;
using Oblatix.ManicTime.ServerWizard.SetupLogs;

namespace Oblatix.ManicTime.ServerWizard.ServerWizard.Initial;

/// <summary>
/// The user picks the next step among the pages this one may lead to, shown by their titles.
/// </summary>
public class InitialViewModel : WizardPage
{
	private readonly ServerWizardViewModel _serverWizardViewModel;

	public InitialViewModel(SetupLog setupLog, ServerWizardViewModel serverWizardViewModel)
	{
		_serverWizardViewModel = serverWizardViewModel;
		SetupLog = setupLog;
		Title = "Database Setup";
		SelectedNextPage = ServerWizardPages.GetPage(Pages.PostgreSqlSetupAlreadyCreated);
	}

	public WizardPage[] NextPageOptions
		=> _serverWizardViewModel.WizardPages.Where(p => AvailableNextPages?.Contains(p.GetType()) == true).ToArray();

	public WizardPage SelectedNextPageOption
	{
		get => NextPageOptions.FirstOrDefault(p => p.GetType() == SelectedNextPage);
		set
		{
			if (value == null || SelectedNextPage == value.GetType()) return;
			SelectedNextPage = value.GetType();
			OnPropertyChanged(nameof(SelectedNextPageOption));
		}
	}
}

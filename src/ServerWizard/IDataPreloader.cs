using System.Threading.Tasks;

namespace Oblatix.ManicTime.ServerWizard.ServerWizard;

/// <summary>
/// Loads data in the background while the first pages are shown; a page awaits the result.
/// </summary>
public interface IDataPreloader
{
	void StartLoading();

	bool IsDataLoaded();

	void CancelLoadingData();

	Task<object> AwaitResult();

	object Result();
}

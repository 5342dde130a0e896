/*
 * Base for background loaders. A subclass's StartLoading calls StartLoadingData, which runs the
 * delegate on the thread pool, stores its result, sets the loaded flag and raises OnDataLoaded.
 * AwaitResult returns the stored result once loading has finished, or else awaits the running
 * task. StartLoadingData must run before AwaitResult or CancelLoadingData, because both use the
 * task and token source it creates.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.ManicTime.ServerWizard.ServerWizard;

public abstract class AbstractDataPreloader : IDataPreloader
{
	private bool                   _isLoaded;
	private Task<object>           _loadingTask;
	private CancellationTokenSource _cancellationTokenSource;
	private object              _result;

	public event EventHandler<object> OnDataLoaded = (_, _) => { };

	protected AbstractDataPreloader()
	{
		_isLoaded = false;
	}

	#region IDataPreloader

	public abstract void StartLoading();

	public bool IsDataLoaded()
	{
		return _isLoaded;
	}

	private void _OnDataLoaded(object result)
	{
		_isLoaded = true;
		_result   = result;
		OnDataLoaded(this, _result);
	}

	protected async void StartLoadingData(Func<object> loadingAction)
	{
		_cancellationTokenSource = new CancellationTokenSource();
		// The token can stop the task only before it starts, since the delegate itself never
		// receives the token.
		_loadingTask             = Task.Run(loadingAction, _cancellationTokenSource.Token);
		_OnDataLoaded(await _loadingTask);
	}

	public void CancelLoadingData()
	{
		_cancellationTokenSource.Cancel();
	}

	public async Task<object> AwaitResult()
	{
		if (_isLoaded) return _result;
		return await _loadingTask;
	}

	public object Result()
	{
		return _result;
	}
	#endregion
}

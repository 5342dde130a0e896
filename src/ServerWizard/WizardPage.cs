using System;
using System.Threading;
using Oblatix.ManicTime.ServerWizard.Infrastructure.Ui;
using Oblatix.ManicTime.ServerWizard.SetupLogs;

namespace Oblatix.ManicTime.ServerWizard.ServerWizard;

/// <summary>
/// One page of the wizard. Next runs Action and, when it returns true, moves to SelectedNextPage
/// if that is one of AvailableNextPages.
/// </summary>
public abstract class WizardPage : ViewModel
{
	private string _title;
	private string _busyText;
	private bool _isProcessing;
	private bool _canExecuteMoveNext = true;
	private bool _allowsCurrentRunningTaskCancellation;

	public SetupLog SetupLog { get; set; }

	public bool IsInitialPage { get; set; }

	public Func<bool> Action { get; set; }

	public Type SelectedNextPage { get; set; }

	public Type[] AvailableNextPages { get; set; }

	/// <summary>
	/// True when the wizard came back to this page from a later one.
	/// </summary>
	public bool HasMovedBackwards { get; set; }

	public string Title
	{
		get => _title;
		set
		{
			if (_title == value) return;
			_title = value;
			OnPropertyChanged(nameof(Title));
		}
	}

	public string BusyText
	{
		get => _busyText;
		set
		{
			if (_busyText == value) return;
			_busyText = value;
			OnPropertyChanged(nameof(BusyText));
		}
	}

	/// <summary>
	/// Next is off while the page processes and on again when it ends.
	/// </summary>
	public bool IsProcessing
	{
		get => _isProcessing;
		set
		{
			if (_isProcessing == value) return;
			_isProcessing = value;
			OnPropertyChanged(nameof(IsProcessing));
			SetCanExecuteMoveNext(!value);
		}
	}

	public bool CanExecuteMoveNext
	{
		get => _canExecuteMoveNext;
		private set
		{
			if (_canExecuteMoveNext == value) return;
			_canExecuteMoveNext = value;
			OnPropertyChanged(nameof(CanExecuteMoveNext));
		}
	}

	/// <summary>
	/// Each time cancellation is allowed, a fresh CancellationTokenSource is made for the task
	/// that starts; the wizard's Cancel cancels it.
	/// </summary>
	public bool AllowsCurrentRunningTaskCancellation
	{
		get => _allowsCurrentRunningTaskCancellation;
		set
		{
			if (value)
				CancellationTokenSource = new CancellationTokenSource();

			if (_allowsCurrentRunningTaskCancellation == value) return;
			_allowsCurrentRunningTaskCancellation = value;
			OnPropertyChanged(nameof(AllowsCurrentRunningTaskCancellation));
		}
	}

	public CancellationTokenSource CancellationTokenSource { get; private set; } = new();

	public void SetCanExecuteMoveNext(bool canExecute)
	{
		CanExecuteMoveNext = canExecute;
	}

	/// <summary>
	/// Writes the message into the setup log as an error; it is a value, never a format.
	/// </summary>
	public void ShowError(string message)
	{
		SetupLog.WriteError("{0}", message);
	}

	public void ShowError(Exception ex)
	{
		ShowError(ex.Message);
	}
}

/*
 * Drives the wizard through its list of pages, the current page and a stack of pages already
 * passed. The enabled state of Next, Back and Cancel is recomputed whenever the current page
 * changes or raises PropertyChanged. Next runs the page's Action, checks the chosen type against
 * the allowed list and switches to the page instance of that type. Back pops the stack, and
 * replacing WizardPages clears it and restarts on the initial page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Oblatix.ManicTime.ServerWizard.Infrastructure.Ui;

namespace Oblatix.ManicTime.ServerWizard.ServerWizard;

/// <summary>
/// Shows one page at a time: Next moves along the page's choice, Back returns the way the wizard
/// came and Cancel stops the page's running task where the page allows it.
/// </summary>
public class ServerWizardViewModel : ViewModel
{
	/// <summary>
	/// Holds the pages left by Next, newest on top, so Back retraces the route taken even where
	/// pages branch.
	/// </summary>
	private readonly Stack<WizardPage> _previousPages = new();
	private WizardPage[] _wizardPages = Array.Empty<WizardPage>();
	private WizardPage _currentPage;

	public ServerWizardViewModel()
	{
		NextCommand = new DelegateCommand(_ => MoveNext()) { CanExecute = false };
		BackCommand = new DelegateCommand(_ => MoveBack()) { CanExecute = false };
		CancelCommand = new DelegateCommand(_ => CancelCurrentTask()) { CanExecute = false };
	}

	public DelegateCommand NextCommand { get; private set; }
	public DelegateCommand BackCommand { get; private set; }
	public DelegateCommand CancelCommand { get; private set; }

	/// <summary>
	/// Setting the pages starts the wizard over on the page marked IsInitialPage.
	/// </summary>
	public WizardPage[] WizardPages
	{
		get => _wizardPages;
		set
		{
			_wizardPages = value ?? Array.Empty<WizardPage>();
			_previousPages.Clear();
			// If no page is marked IsInitialPage, CurrentPage becomes null and every command stays
			// off.
			CurrentPage = _wizardPages.FirstOrDefault(p => p.IsInitialPage);
			OnPropertyChanged(nameof(WizardPages));
		}
	}

	public WizardPage CurrentPage
	{
		get => _currentPage;
		private set
		{
			// The handler moves from the old page to the new one, so only the shown page's
			// changes, such as IsProcessing ending, refresh the commands.
			if (_currentPage == value) return;

			if (_currentPage != null)
				_currentPage.PropertyChanged -= CurrentPage_PropertyChanged;
			_currentPage = value;
			if (_currentPage != null)
				_currentPage.PropertyChanged += CurrentPage_PropertyChanged;

			OnPropertyChanged(nameof(CurrentPage));
			UpdateCommands();
		}
	}

	private void CurrentPage_PropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		UpdateCommands();
	}

	private void UpdateCommands()
	{
		var page = CurrentPage;
		// With AvailableNextPages null, the lifted comparison null > 0 is false, so Next stays
		// off.
		NextCommand.CanExecute = page != null && page.CanExecuteMoveNext && page.AvailableNextPages?.Length > 0;
		// Back is off while the page processes or the stack is empty, which keeps MoveBack from
		// popping an empty stack.
		BackCommand.CanExecute = page != null && !page.IsProcessing && _previousPages.Count > 0;
		CancelCommand.CanExecute = page != null && page.AllowsCurrentRunningTaskCancellation;
	}

	private void MoveNext()
	{
		var page = CurrentPage;
		// An Action returning false keeps the wizard on this page; a page without an Action moves
		// straight on.
		if (page.Action != null && !page.Action())
			return;

		// A selected type outside AvailableNextPages, or a null list, leaves the wizard in place
		// without a message.
		if (page.AvailableNextPages?.Contains(page.SelectedNextPage) != true)
			return;

		var nextPage = WizardPages.FirstOrDefault(p => p.GetType() == page.SelectedNextPage);
		if (nextPage == null)
			return;

		// The page is pushed before switching so Back returns here; HasMovedBackwards false marks
		// the next page as reached going forward.
		_previousPages.Push(page);
		nextPage.HasMovedBackwards = false;
		CurrentPage = nextPage;
	}

	private void MoveBack()
	{
		var previousPage = _previousPages.Pop();
		previousPage.HasMovedBackwards = true;
		CurrentPage = previousPage;
	}

	private void CancelCurrentTask()
	{
		if (CurrentPage.AllowsCurrentRunningTaskCancellation)
			CurrentPage.CancellationTokenSource.Cancel();
	}
}

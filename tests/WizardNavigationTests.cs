/*
 * Drives a TestWizard through Next, Back and Cancel and checks which page is current and which
 * commands are enabled. The tests cover the fresh-install walk, a breadth-first check that every
 * registered page is reachable, the upgrade branch chosen by a server config in the source
 * directory, and how a refusing or busy page gates the commands.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Oblatix.ManicTime.ServerWizard.ServerWizard;
using Oblatix.ManicTime.ServerWizard.ServerWizard.AuthenticationSetup;
using Oblatix.ManicTime.ServerWizard.ServerWizard.DatabaseStructureCreation;
using Oblatix.ManicTime.ServerWizard.ServerWizard.FeatureSelection;
using Oblatix.ManicTime.ServerWizard.ServerWizard.Final;
using Oblatix.ManicTime.ServerWizard.ServerWizard.FirewallSetup;
using Oblatix.ManicTime.ServerWizard.ServerWizard.HttpsSetup;
using Oblatix.ManicTime.ServerWizard.ServerWizard.Initial;
using Oblatix.ManicTime.ServerWizard.ServerWizard.Migration;
using Oblatix.ManicTime.ServerWizard.ServerWizard.PostgreSetup.AlreadyCreated;
using Oblatix.ManicTime.ServerWizard.ServerWizard.ServerShutdownNotification;
using Xunit;

namespace Oblatix.ManicTime.ServerWizard.Tests;

public class WizardNavigationTests
{
	[Fact]
	public void FreshInstallWalksToTheFinalPageAndBackReturnsOnePage()
	{
		var test = new TestWizard();
		Assert.IsType<FeatureSelectionViewModel>(test.Wizard.CurrentPage);
		Assert.False(test.Wizard.BackCommand.CanExecute);

		test.Next();
		var initial = Assert.IsType<InitialViewModel>(test.Wizard.CurrentPage);
		// The initial page is expected to offer exactly six next-page options, and one is picked
		// by title.
		Assert.Equal(6, initial.NextPageOptions.Length);
		initial.SelectedNextPageOption = initial.NextPageOptions.Single(p => p.Title == "Database Structure Creation");

		// This is the expected order of pages after Database Structure Creation, one per Next.
		var walk = new[] { typeof(DatabaseStructureCreationViewModel), typeof(AuthenticationSetupViewModel), typeof(FirewallSetupViewModel), typeof(HttpsSetupViewModel), typeof(FinalViewModel) };
		foreach (var page in walk)
		{
			test.Next();
			Assert.IsType(page, test.Wizard.CurrentPage);
		}

		// On the final page Next is disabled. Back then returns exactly one page and marks that
		// page as reached backwards.
		Assert.False(test.Wizard.NextCommand.CanExecute);
		test.Wizard.BackCommand.Execute(null);
		var https = Assert.IsType<HttpsSetupViewModel>(test.Wizard.CurrentPage);
		Assert.True(https.HasMovedBackwards);
	}

	[Fact]
	public void EveryPageIsReachableFromTheFirstPage()
	{
		var test = new TestWizard();
		var reached = new HashSet<Type> { test.Wizard.CurrentPage.GetType() };
		// Breadth-first search over AvailableNextPages, starting from the first page.
		var toVisit = new Queue<WizardPage>(new[] { test.Wizard.CurrentPage });
		while (toVisit.Count > 0)
		{
			// A page with null AvailableNextPages is treated as having no successors.
			foreach (var next in toVisit.Dequeue().AvailableNextPages ?? Array.Empty<Type>())
			{
				// HashSet.Add returns false for a type already seen, so each page is queued once
				// and cycles end. Single throws unless exactly one registered page has that type.
				if (reached.Add(next))
					toVisit.Enqueue(test.Wizard.WizardPages.Single(p => p.GetType() == next));
			}
		}

		// Both sides are sorted by name so order is ignored. Equality means no registered page is
		// unreachable and no next page lies outside WizardPages.
		Assert.Equal(test.Wizard.WizardPages.Select(p => p.GetType()).OrderBy(t => t.Name), reached.OrderBy(t => t.Name));
	}

	[Fact]
	public void SourceWithServerConfigurationTakesTheUpgradePath()
	{
		// The source directory holds only a minimal server config file, and that alone is expected
		// to switch the wizard onto the upgrade path.
		var source = TestWizard.NewDirectory("wizard-source");
		File.WriteAllText(Path.Combine(source, "ManicTimeServer.exe.config"), "<configuration />");
		var test = new TestWizard(source);

		test.Next();
		Assert.IsType<ServerShutdownNotificationViewModel>(test.Wizard.CurrentPage);
		test.Next();
		Assert.IsType<MigrationViewModel>(test.Wizard.CurrentPage);
	}

	[Fact]
	public void NextStaysOnAPageWhoseActionRefusesAndCancelStopsItsTask()
	{
		var test = new TestWizard();
		test.Next();
		// Setting SelectedNextPage directly bypasses the option list to jump to the PostgreSQL
		// page.
		test.Page<InitialViewModel>().SelectedNextPage = typeof(PostgreSqlSetupAlreadyCreatedViewModel);
		test.Next();
		var page = Assert.IsType<PostgreSqlSetupAlreadyCreatedViewModel>(test.Wizard.CurrentPage);

		// Without a validated connection the page refuses, so Next leaves the same instance
		// current and logs the reason.
		test.Next();
		Assert.Same(page, test.Wizard.CurrentPage);
		Assert.Contains("Server connection has not been successfully validated yet", test.SetupLog.SetupLogText);

		// Cancel stays disabled until the page allows cancelling its running task. Executing it
		// then requests cancellation on the page's token source.
		Assert.False(test.Wizard.CancelCommand.CanExecute);
		page.AllowsCurrentRunningTaskCancellation = true;
		test.Wizard.CancelCommand.Execute(null);
		Assert.True(page.CancellationTokenSource.IsCancellationRequested);

		// While the page is processing, both Next and Back are disabled.
		page.IsProcessing = true;
		Assert.False(test.Wizard.NextCommand.CanExecute);
		Assert.False(test.Wizard.BackCommand.CanExecute);
	}
}

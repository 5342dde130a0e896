/*
 * Builds a wizard the way the program does, each run in its own temp folder with the static setup
 * state reset. Helpers press Next only when it is enabled and poll a condition with a timeout.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Oblatix.ManicTime.ServerWizard;
using Oblatix.ManicTime.ServerWizard.CommonSettings;
using Oblatix.ManicTime.ServerWizard.Infrastructure;
using Oblatix.ManicTime.ServerWizard.ServerWizard;
using Oblatix.ManicTime.ServerWizard.SetupLogs;
using Xunit;

// The wizard keeps its choices in static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Oblatix.ManicTime.ServerWizard.Tests;

/// <summary>
/// Starts the wizard as the program does: a container registered like ManicTimeServerWizardModule
/// (which is WPF-bound and not compiled here) resolves ShellViewModel.
/// </summary>
public class TestWizard
{
	public IContainer Container { get; }
	public ShellViewModel Shell { get; }
	public ServerWizardViewModel Wizard => Shell.ServerWizardViewModel;
	public SetupLog SetupLog => Shell.SetupLog;
	public string TempDirectory { get; }
	public string TargetDirectory { get; }

	/// <summary>
	/// Read once when the class is first used, before any constructor changes TMPDIR, so new
	/// folders stay under the system temp path rather than inside an earlier run's folder.
	/// </summary>
	private static readonly string TempRoot = Path.GetTempPath();

	public static string NewDirectory(string name) => Directory.CreateDirectory(Path.Combine(TempRoot, name + "-" + Guid.NewGuid().ToString("N"))).FullName;

	/// <summary>
	/// Each run gets its own temp path (logs, migration folder) and its own target folder.
	/// </summary>
	public TestWizard(string sourceDirectory = null)
	{
		TempDirectory = NewDirectory("wizard-test");
		// On Unix, Path.GetTempPath reads TMPDIR, so anything written under the temp path, such as
		// the wizard log at WizardLogPath, lands in this run's folder.
		Environment.SetEnvironmentVariable("TMPDIR", TempDirectory + "/");
		TargetDirectory = Directory.CreateDirectory(Path.Combine(TempDirectory, "target")).FullName;
		// The shared static settings are reset so one test's choices don't carry into the next.
		CommonSetupHelper.TargetManicTimeServerDirectory = TargetDirectory;
		CommonSetupHelper.IsUpgrade = false;
		CommonSetupHelper.ServerConfiguration = null;

		var assembly = typeof(ShellViewModel).Assembly;
		var builder = new ContainerBuilder();
		// Every concrete class whose name ends in ViewModel is registered, with property injection
		// that keeps values the constructor already set.
		foreach (var type in assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && t.ToString().EndsWith("ViewModel")))
			builder.RegisterType(type).PropertiesAutowired(PropertyWiringOptions.PreserveSetValues);
		// Preloaders are single instances, so the one ShellViewModel started is the one a test can
		// await.
		builder.RegisterAssemblyTypes(assembly).Where(t => t.ImplementsInterface<IDataPreloader>()).As<IDataPreloader>().SingleInstance();
		builder.RegisterType<ServerWizardViewModel>().SingleInstance();
		builder.RegisterType<SetupLog>().SingleInstance();
		Container = builder.Build();

		Shell = Container.Resolve<ShellViewModel>();
		if (sourceDirectory != null)
			CommonSetupHelper.SourceManicTimeServerDirectory = sourceDirectory;
	}

	public string WizardLogPath => Path.Combine(TempDirectory, "ManicTime", "Server", "Logs", "Wizard.log");

	public T Page<T>() where T : WizardPage => Wizard.WizardPages.OfType<T>().Single();

	public void Next()
	{
		// Next is asserted enabled first, so a blocked step fails naming the current page.
		Assert.True(Wizard.NextCommand.CanExecute, $"Next is off on {Wizard.CurrentPage.GetType().Name}");
		Wizard.NextCommand.Execute(null);
	}

	public static async Task WaitUntil(Func<bool> condition, int seconds = 60)
	{
		// Polls every 50 ms until the condition holds, and fails the test after the deadline,
		// which is 60 seconds by default.
		var deadline = DateTime.UtcNow.AddSeconds(seconds);
		while (!condition())
		{
			Assert.True(DateTime.UtcNow < deadline, "Timed out waiting");
			await Task.Delay(50);
		}
	}
}

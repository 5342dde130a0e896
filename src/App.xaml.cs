/*
 * Startup configures the application from its own assembly, resolves the ApplicationController and
 * runs it. Run hooks the application's Exit event and sets the window title. If the current
 * identity's owner SID is the built-in Administrators group, it shows the shell view model;
 * otherwise it relaunches the program with the runas verb and shuts this instance down. The module
 * registers, from the executing assembly, view models found by name suffix, window initializers,
 * data preloaders, and singletons for the wizard view model and the setup log. The module
 * initializer binds views to view models by convention, but only while a WPF Application object
 * exists.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Autofac;
using Oblatix.ManicTime.ServerWizard.Infrastructure;
using Oblatix.ManicTime.ServerWizard.Infrastructure.Ioc;
using Oblatix.ManicTime.ServerWizard.Infrastructure.Ui;

namespace Oblatix.ManicTime.ServerWizard;

public partial class App : Application
{
	private void App_OnStartup(object sender, StartupEventArgs e)
	{
		new ApplicationConfigurator()
			.WithAssembly(GetType().Assembly)
			.Configure()
			.GetInstance<ApplicationController>()
			.Run();
	}
}

public class ApplicationController
{
	private readonly IWindowManager _windowManager;

	public ApplicationController(IWindowManager windowManager)
	{
		_windowManager = windowManager;
	}

	public void Run()
	{
		Application.Current.Exit += (_, _) => OnExit();

		_windowManager.ApplicationName = "ManicTime Server Setup";

		// A null Owner falls through to false via ??, so the process is treated as not elevated
		// and goes down the relaunch path.
		if (System.Security.Principal.WindowsIdentity.GetCurrent().Owner?.IsWellKnown(System.Security.Principal.WellKnownSidType.BuiltinAdministratorsSid)
			?? false)
			_windowManager.Show<ShellViewModel>(null);
		else
			RestartElevated();
	}

	public void Exit()
	{
		Application.Current.Shutdown();
	}

	private void OnExit()
	{
	}

	private void RestartElevated()
	{
		var args = Environment.GetCommandLineArgs();
		// The "elevated" marker is added to every relaunch. An instance that already carries it
		// and still lacks admin rights returns here without relaunching again or calling Exit.
		if (args.Contains("elevated"))
			return;
		// With the .NET host the first argument can be the .dll path, for example
		// "C:\x\Wizard.dll", which becomes "C:\x\Wizard.exe". The runas verb needs UseShellExecute
		// set to true.
		var psi = new ProcessStartInfo { FileName = args.First().RemoveFromEnd(".dll") + ".exe", Verb = "runas", UseShellExecute = true };
		foreach (var arg in args.Skip(1))
			psi.ArgumentList.Add(arg);
		psi.ArgumentList.Add("elevated");
		try
		{
			Process.Start(psi);
		}
		catch (Win32Exception)
		{
			// The user declined the elevation prompt; the wizard still shuts down.
		}
		// Reached whether the new process started or the prompt was declined, so the unelevated
		// instance shuts down either way.
		Exit();
	}
}

public class ManicTimeServerWizardModule : Autofac.Module
{
	protected override void Load(ContainerBuilder builder)
	{
		builder.RegisterType<ApplicationController>().SingleInstance();

		// Types are matched by their full name ending in "ViewModel". PreserveSetValues stops
		// property injection from overwriting values that are already non-default.
		foreach (var type in Assembly.GetExecutingAssembly().GetTypes().Where(t => t.IsClass && !t.IsAbstract && t.ToString().EndsWith("ViewModel")))
		{
			builder.RegisterType(type).PropertiesAutowired(PropertyWiringOptions.PreserveSetValues);
		}

		// Without an As clause, Autofac registers these types only as themselves.
		builder.RegisterAssemblyTypes(Assembly.GetExecutingAssembly()).Where(t => t.ImplementsInterface<IWindowInitializer>());
		// Registered as singletons, so the array injected into ShellViewModel holds the same
		// instances every other consumer receives.
		builder.RegisterAssemblyTypes(Assembly.GetExecutingAssembly()).Where(t => t.ImplementsInterface<ServerWizard.IDataPreloader>()).As<ServerWizard.IDataPreloader>().SingleInstance();

		// Shared instance, so the WizardPages assigned by ShellViewModel are visible to every
		// other consumer of the wizard view model.
		builder.RegisterType<ServerWizard.ServerWizardViewModel>().SingleInstance();
		builder.RegisterType<SetupLogs.SetupLog>().SingleInstance();
	}
}

public class ManicTimeServerWizardModuleInitializer : IModuleInitializer
{
	private readonly ViewModelBinder _viewModelBinder;

	public ManicTimeServerWizardModuleInitializer(ViewModelBinder viewModelBinder)
	{
		_viewModelBinder = viewModelBinder;
	}

	public void Initialize()
	{
		if (Application.Current == null)
			return;

		// Convention based view location
		_viewModelBinder.BindAll(Assembly.GetExecutingAssembly());
	}
} 

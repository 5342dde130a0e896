using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.ServerWizard.Helpers;
using Oblatix.ManicTime.ServerWizard.Infrastructure.Logging;
using Oblatix.ManicTime.ServerWizard.Infrastructure.Settings;

namespace Oblatix.ManicTime.ServerWizard.CommonSettings;

/// <summary>
/// Choices and folders shared by the wizard's pages. The configuration folder of an installation
/// is its server directory and its data folder is "Data" under it; a migration passes through
/// "Data" and "Config" under one folder in the temp path.
/// </summary>
public static class CommonSetupHelper
{
	private const string ServerSettingsFileName = "ManicTimeServerSettings.json";

	public static string TargetManicTimeServerDirectory { get; set; } = AppContext.BaseDirectory;
	public static string SourceManicTimeServerDirectory { get; set; }
	public static WizardMode SelectedWizardMode { get; set; }
	public static ManicTimeFeature SelectedFeature { get; set; }
	public static bool IsUpgrade { get; set; }
	public static DynamicSettings ServerConfiguration { get; set; }

	public static string SourceConfigDir => SourceManicTimeServerDirectory;
	public static string SourceDataDir => Path.Combine(SourceManicTimeServerDirectory, "Data");
	public static string TargetConfigDir => TargetManicTimeServerDirectory;
	public static string TargetDataDir => Path.Combine(TargetManicTimeServerDirectory, "Data");

	private static string TempMigrationDir => Path.Combine(Path.GetTempPath(), "ManicTime", "Server", "Migration");
	public static string TempDataDir => Path.Combine(TempMigrationDir, "Data");
	public static string TempConfigDir => Path.Combine(TempMigrationDir, "Config");
	public static string TempOldServerConfigurationDir => TempConfigDir;

	public static string SourceNewServerConfigurationPath => Path.Combine(SourceConfigDir, ServerSettingsFileName);
	public static string TempNewServerConfigurationPath => Path.Combine(TempConfigDir, ServerSettingsFileName);

	/// <summary>
	/// The old server's configuration file in the folder, the current name before the one kept
	/// from an earlier migration; null when neither is there.
	/// </summary>
	public static string OldConfigurationFile(string directory)
	{
		return new[] { "ManicTimeServer.exe.config", "ManicTimeServer.exe.old.config" }
			.Select(name => Path.Combine(directory, name))
			.FirstOrDefault(File.Exists);
	}

	public static void SaveServerConfiguration()
	{
		DirectoryHelper.EnsureDirectoryExist(TargetConfigDir);
		File.WriteAllText(Path.Combine(TargetConfigDir, ServerSettingsFileName), ServerConfiguration.Serialize());
	}

	/// <summary>
	/// Runs ManicTimeServer.exe in the folder with the command and waits for it to exit; its
	/// output goes to the application log. Never throws, since it is awaited from async void
	/// handlers: a failure is logged.
	/// </summary>
	public static async Task ExecuteManicTimeServerCommand(string directory, string command, CancellationToken cancellationToken)
	{
		try
		{
			using var process = new Process();
			process.StartInfo = new ProcessStartInfo(Path.Combine(directory, "ManicTimeServer.exe"), command)
			{
				WorkingDirectory = directory,
				UseShellExecute = false,
				CreateNoWindow = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true
			};
			process.OutputDataReceived += (_, e) =>
			{
				if (e.Data != null)
					ApplicationLog.WriteInfo("ManicTimeServer: {0}", e.Data);
			};
			process.ErrorDataReceived += (_, e) =>
			{
				if (e.Data != null)
					ApplicationLog.WriteError("ManicTimeServer: {0}", e.Data);
			};

			ApplicationLog.WriteInfo("Running ManicTimeServer.exe {0} in {1}", command, directory);
			process.Start();
			process.BeginOutputReadLine();
			process.BeginErrorReadLine();
			await process.WaitForExitAsync(cancellationToken);
			ApplicationLog.WriteInfo("ManicTimeServer.exe {0} exited with code {1}", command, process.ExitCode);
		}
		catch (Exception ex)
		{
			ApplicationLog.WriteError(ex);
		}
	}
}

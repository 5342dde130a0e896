/*
 * Runs the migration step of the server wizard. On the first attach it sends a "stop" command to
 * the server in the source directory. Then, unless the user came back from a later page or a run
 * already succeeded, it migrates in two stages on worker threads. The first stage copies logs and
 * configuration files from the source into temporary directories, and the second moves them from
 * there into the target. Each stage writes progress lines into one shared StringBuilder,
 * republished as ManicTimeServerOutput, and into the setup log. TristateMessageStatus records how
 * the run went, and only Success lets the wizard move on and saves the server configuration.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Oblatix.ManicTime.ServerWizard.CommonSettings;
using Oblatix.ManicTime.ServerWizard.Helpers;
using Oblatix.ManicTime.ServerWizard.Infrastructure;
using Oblatix.ManicTime.ServerWizard.Infrastructure.Logging;
using Oblatix.ManicTime.ServerWizard.Infrastructure.Ui;
using Oblatix.ManicTime.ServerWizard.SetupLogs;

namespace Oblatix.ManicTime.ServerWizard.ServerWizard.Migration
{
	public class MigrationViewModel : WizardPage
	{
		/// <summary>
		/// Holds every output line of the current run; it is emptied at the start of each run, and
		/// its whole text is pushed to ManicTimeServerOutput after each write.
		/// </summary>
		private readonly StringBuilder _manicTimeServerOutputBuilder;
		private string _manicTimeServerOutput = null;
		/// <summary>
		/// Stays Unset until a run starts; MoveNext returns true only when this is Success.
		/// </summary>
		private TristateMessageStatus _tristateMessageStatus = TristateMessageStatus.Unset;

		public MigrationViewModel(SetupLog setupLog)
		{
			SetupLog = setupLog;
			IsInitialPage = false;
			Action = MoveNext;
			Title = "Migration";

			_manicTimeServerOutputBuilder = new StringBuilder();

			SelectedNextPage = ServerWizardPages.GetPage(Pages.DatabaseStructureCreation);

			// Starts disabled; MigrateWrappedCall re-enables it in its finally block, so a retry
			// is offered only once a run has ended.
			RemigrateCommand = new DelegateCommand(async x => await MigrateWrappedCall()) { CanExecute = false };
		}

		public DelegateCommand RemigrateCommand { get; private set; }

		public string ManicTimeServerOutput
		{
			get { return _manicTimeServerOutput; }
			set
			{
				if (_manicTimeServerOutput == value)
					return;

				_manicTimeServerOutput = value;
				OnPropertyChanged("ManicTimeServerOutput");
			}
		}

		public TristateMessageStatus TristateMessageStatus
		{
			get { return _tristateMessageStatus; }
			set
			{
				if (_tristateMessageStatus == value)
					return;

				_tristateMessageStatus = value;
				OnPropertyChanged("TristateMessageStatus");
			}
		}


		/// <summary>
		/// isReattached is false only on the first attach, so the stop command is sent once per
		/// page instance, while the migration check below runs on every attach.
		/// </summary>
		protected override async void OnViewAttached(bool isReattached)
		{
			base.OnViewAttached(isReattached);

			if (isReattached == false)
			{
				// stop service
				await CommonSetupHelper.ExecuteManicTimeServerCommand(CommonSetupHelper.SourceManicTimeServerDirectory, "stop", default);
			}

			// A run that already succeeded is not repeated, and arriving backwards from a later
			// page also skips it; otherwise the status is reset and migration runs again.
			if (HasMovedBackwards == false && TristateMessageStatus != TristateMessageStatus.Success)
			{
				TristateMessageStatus = TristateMessageStatus.Unset;
				await MigrateWrappedCall();
			}
		}

		private async Task<bool> PrepareTempDirectoryWrappedCall()
		{
			try
			{
				// On an exception the stage records Error, shows it and returns false, which makes
				// MigrateWrappedCall skip the target stage.
				TristateMessageStatus = TristateMessageStatus.Working;
				WriteManicTimeServerOutput("Preparing temporary directory...");

				// The file work runs on a thread-pool thread, so the caller's thread is free while
				// directories are copied.
				await Task.Run(() => PrepareTempDirectory());

				WriteManicTimeServerOutput("Temporary directory prepared.");
			}
			catch (Exception ex)
			{
				TristateMessageStatus = TristateMessageStatus.Error;
				ShowError(ex);
				return false;
			}

			return true;
		}

		private async Task<bool> MoveTemporaryDirectoryToTargetDirectoryWrappedCall()
		{
			try
			{
				// Same pattern as the temp stage: Working while it runs, Error with false on any
				// exception.
				TristateMessageStatus = TristateMessageStatus.Working;
				WriteManicTimeServerOutput("Preparing target directory...");

				await Task.Run(() => MoveTempDirectoryToTargetDirectory());

				WriteManicTimeServerOutput("Target directory prepared.");
			}
			catch (Exception ex)
			{
				TristateMessageStatus = TristateMessageStatus.Error;
				ShowError(ex);
				return false;
			}

			return true;
		}

		private async Task<bool> MigrateWrappedCall()
		{
			try
			{
				// Each run starts from empty output, so a retry does not show the previous run's
				// lines.
				ClearManicTimeServerOutput();

				IsProcessing = true;
				RemigrateCommand.CanExecute = false;
				TristateMessageStatus = TristateMessageStatus.Working;

				var success = await PrepareTempDirectoryWrappedCall();

				// The target move is attempted only when temp preparation succeeded, so a failed
				// copy never reaches the target.
				if (success)
					success = await MoveTemporaryDirectoryToTargetDirectoryWrappedCall();

				// After the stages the status is either Success or Error; Success saves the
				// configuration, and Error blocks moving forward.
				TristateMessageStatus = success ? TristateMessageStatus.Success : TristateMessageStatus.Error;

				if (TristateMessageStatus == TristateMessageStatus.Success)
				{
					CommonSetupHelper.SaveServerConfiguration();
				}
				else
				{
					SetCanExecuteMoveNext(false);
				}
			}
			catch (Exception ex)
			{
				TristateMessageStatus = TristateMessageStatus.Error;
				ShowError(ex);
				return false;
			}
			finally
			{
				// The finally block runs on both normal and exception paths, so Remigrate always
				// becomes available again and an Error status always disables moving next.
				RemigrateCommand.CanExecute = true;
				IsProcessing = false;

				if (TristateMessageStatus == TristateMessageStatus.Error)
				{
					SetCanExecuteMoveNext(false);
				}
			}

			// Returns true only when the run did not end in Error.
			return TristateMessageStatus != TristateMessageStatus.Error;
		}

		/// <summary>
		/// When source and temp config directories are the same path, only the directory checks run
		/// and nothing is copied; otherwise the temp side is rebuilt from the source.
		/// </summary>
		private void PrepareTempDirectory()
		{
			WriteManicTimeServerOutput("Ensuring directories exist...");

			DirectoryHelper.EnsureDirectoryExist(CommonSetupHelper.SourceDataDir);
			DirectoryHelper.EnsureDirectoryExist(CommonSetupHelper.TempDataDir);

			if (DirectoryHelper.PathEquals(CommonSetupHelper.SourceConfigDir, CommonSetupHelper.TempConfigDir) == false)
			{
				// clean directory
				WriteManicTimeServerOutput("Preparing temp data directory");
				DirectoryHelper.EnsureCleanDirectoryExist(CommonSetupHelper.TempConfigDir);
				// Removes old copies of the two configuration files from the temp data directory
				// before new copies are placed in the temp config directory.
				if (File.Exists(Path.Combine(CommonSetupHelper.TempDataDir, @"ManicTimeServer.exe.config")))
					File.Delete(Path.Combine(CommonSetupHelper.TempDataDir, @"ManicTimeServer.exe.config"));
				if (File.Exists(Path.Combine(CommonSetupHelper.TempDataDir, @"ManicTimeServerSettings.json")))
					File.Delete(Path.Combine(CommonSetupHelper.TempDataDir, @"ManicTimeServerSettings.json"));

				// move data (logs) to temp directory
				WriteManicTimeServerOutput("Moving source data directory files (logs)");
				var dataLogDir = Path.Combine(CommonSetupHelper.SourceDataDir, "Logs");
				// deleteSourceDir: true means the source log directory is removed after copying,
				// so the logs end up only under the temp data directory.
				DirectoryHelper.CopyDirectory(dataLogDir, Path.Combine(CommonSetupHelper.TempDataDir, "Logs"), overwrite: true, deleteSourceDir: true);

				// move configuration files to temp directory
				WriteManicTimeServerOutput("Moving configuration files");

				// OldConfigurationFile yields null when there is no old-style config to carry
				// over; the copy is stored under the ".old.config" name.
				var oldConfigurationFile = CommonSetupHelper.OldConfigurationFile(CommonSetupHelper.SourceConfigDir);
				if (oldConfigurationFile != null)
				{
					File.Copy(oldConfigurationFile, Path.Combine(CommonSetupHelper.TempConfigDir, @"ManicTimeServer.exe.old.config"), overwrite: true);
				}

				// The JSON settings file is optional; when the source has none, none is copied.
				if (File.Exists(CommonSetupHelper.SourceNewServerConfigurationPath))
				{
					File.Copy(CommonSetupHelper.SourceNewServerConfigurationPath, Path.Combine(CommonSetupHelper.TempConfigDir, @"ManicTimeServerSettings.json"), overwrite: true);
				}
			}
		}

		private void MoveTempDirectoryToTargetDirectory()
		{
			WriteManicTimeServerOutput("Ensuring directories exist...");

			DirectoryHelper.EnsureDirectoryExist(CommonSetupHelper.TempDataDir);
			DirectoryHelper.EnsureDirectoryExist(CommonSetupHelper.TargetDataDir);

			// Mirrors the temp stage: when temp and target config directories differ, the target
			// is cleaned, the temp data directory is moved into it, and then the config files are
			// moved.
			if (DirectoryHelper.PathEquals(CommonSetupHelper.TempConfigDir, CommonSetupHelper.TargetConfigDir) == false)
			{
				WriteManicTimeServerOutput("Preparing target data directory");
				// move data directory
				DirectoryHelper.EnsureCleanDirectoryExist(CommonSetupHelper.TargetDataDir);
				WriteManicTimeServerOutput("Data directory cleaned");
				if (File.Exists(Path.Combine(CommonSetupHelper.TargetConfigDir, @"ManicTimeServer.exe.config")))
					File.Delete(Path.Combine(CommonSetupHelper.TargetConfigDir, @"ManicTimeServer.exe.config"));
				// Deleting the target settings file here is what lets the later File.Move of the
				// JSON file succeed without an overwrite flag.
				if (File.Exists(Path.Combine(CommonSetupHelper.TargetConfigDir, @"ManicTimeServerSettings.json")))
					File.Delete(Path.Combine(CommonSetupHelper.TargetConfigDir, @"ManicTimeServerSettings.json"));
				WriteManicTimeServerOutput("Moving temp data directory");
				DirectoryHelper.MoveDirectory(CommonSetupHelper.TempDataDir, CommonSetupHelper.TargetDataDir);

				// move configuration files
				WriteManicTimeServerOutput("Moving configuration files");

				var oldConfigurationFile = CommonSetupHelper.OldConfigurationFile(CommonSetupHelper.TempOldServerConfigurationDir);
				if (oldConfigurationFile != null)
				{
					// Unlike the copies in the temp stage, these are moves, so the temp copies are
					// gone afterwards.
					File.Move(oldConfigurationFile, Path.Combine(CommonSetupHelper.TargetConfigDir, @"ManicTimeServer.exe.old.config"), overwrite: true);
				}
				if (File.Exists(CommonSetupHelper.TempNewServerConfigurationPath))
				{
					File.Move(CommonSetupHelper.TempNewServerConfigurationPath, Path.Combine(CommonSetupHelper.TargetConfigDir, @"ManicTimeServerSettings.json"));
				}

				// Directory.Delete without the recursive flag only removes an empty directory; a
				// failure is only logged, so the migration still counts as successful.
				try
				{
					Directory.Delete(CommonSetupHelper.TempConfigDir);
				}
				catch (Exception ex)
				{
					ApplicationLog.WriteError(ex);
				}
			}
		}

		private void ClearManicTimeServerOutput()
		{
			_manicTimeServerOutputBuilder.Clear();
			ManicTimeServerOutput = String.Empty;
		}

		/// <summary>
		/// Formats the line with string.Format and ignores a null format. A line starting with
		/// digits and "%" (e.g. "45%") is appended without a line break, so the next write
		/// continues on the same line: "45%" then "Done" shows "45%Done".
		/// </summary>
		private void WriteManicTimeServerOutput(string format, params object[] args)
		{
			if (format == null)
				return;

			var line = string.Format(format, args);
			var overWrite = System.Text.RegularExpressions.Regex.Match(line, @"^\d+%").Success;
			ManicTimeServerOutput = !overWrite ? _manicTimeServerOutputBuilder.AppendLine(line).ToString() : _manicTimeServerOutputBuilder.Append(line).ToString();

			// The setup log gets the unformatted format string and arguments, so its output does
			// not depend on the percent rule above.
			SetupLog.WriteConsoleOutput(format, args);
		}

		/// <summary>
		/// Used as the page's Action: the wizard can leave this page only after a migration run
		/// ended in Success.
		/// </summary>
		private bool MoveNext()
		{
			return TristateMessageStatus == TristateMessageStatus.Success;
		}
	}

}

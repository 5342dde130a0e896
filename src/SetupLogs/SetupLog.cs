/*
 * Collects setup messages in a text property that raises PropertyChanged, so bound views update,
 * and mirrors each message to the application log.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Oblatix.ManicTime.ServerWizard.Infrastructure.Logging;

namespace Oblatix.ManicTime.ServerWizard.SetupLogs;

public class SetupLog : INotifyPropertyChanged
{
	private string _setupLogText;

	public string SetupLogText
	{
		get => _setupLogText;
		set
		{
			// The equality guard skips notifications when the value has not changed.
			if (_setupLogText == value) return;
			_setupLogText = value;
			OnPropertyChanged();
		}
	}

	public void WriteInfo(string format, params object[] args)
	{
		var message = string.Format(format, args);
		// A null starting text concatenates as empty. For example, a first message "a" yields "a"
		// followed by a newline.
		SetupLogText = SetupLogText + message + Environment.NewLine;
		ApplicationLog.WriteInfo(message);
	}

	public void WriteError(string format, params object[] args)
	{
		var message = string.Format(format, args);
		SetupLogText = SetupLogText + message + Environment.NewLine;
		ApplicationLog.WriteError(message);
	}

	public void WriteConsoleOutput(string format, params object[] args)
	{
		string message;
		// Text that is not a valid format, such as raw process output containing braces, falls
		// back to the unformatted string. Console output is written only to the application log,
		// never to SetupLogText.
		try
		{
			message = string.Format(format, args);
		}
		catch
		{
			message = format;
		}

		ApplicationLog.WriteInfo($"***{message}");
	}

	public event PropertyChangedEventHandler PropertyChanged;

	protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}

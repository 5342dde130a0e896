/*
 * Checks that setup messages reach both the on-screen log text and the tab-separated wizard log
 * files, and that DynamicSettings updates return changed copies and merge JSON.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Oblatix.ManicTime.ServerWizard.Infrastructure.Logging;
using Oblatix.ManicTime.ServerWizard.Infrastructure.Settings;
using Xunit;

namespace Oblatix.ManicTime.ServerWizard.Tests;

public class LogAndSettingsTests
{
	/// <summary>
	/// Each log line splits on tabs into seven columns; column 1 is the level letter, 4 a hash, 5 a
	/// kind such as Start, Text or Stop, and 6 the JSON payload.
	/// </summary>
	private static string[][] Lines(string path) => File.ReadAllLines(path).Select(l => l.Split('\t')).ToArray();

	[Fact]
	public void WizardLogKeepsEachErrorOnceWithItsJsonInTheErrorsFile()
	{
		var test = new TestWizard();
		// The braces test that the text is taken as a value, and the Guid makes it unique to this
		// run.
		var error = "Cannot reach {server} " + Guid.NewGuid();
		var otherError = "Other error " + Guid.NewGuid();

		test.SetupLog.WriteError("{0}", error);
		test.SetupLog.WriteError("{0}", error);
		test.SetupLog.WriteError("{0}", otherError);
		ApplicationLog.WriteDebug("Debug line {0}", error);
		test.SetupLog.WriteInfo("Step {0} done", 1);
		test.Shell.AttachView(new object());
		test.Shell.DetachView();

		// The on-screen text keeps all three errors, the duplicate included, and the info line
		// with its argument filled in.
		Assert.Equal($"{error}{Environment.NewLine}{error}{Environment.NewLine}{otherError}{Environment.NewLine}Step 1 done{Environment.NewLine}", test.SetupLog.SetupLogText);

		var lines = Lines(test.WizardLogPath);
		Assert.All(lines, l => Assert.Equal(7, l.Length));
		Assert.Equal("Start", lines[0][5]);
		Assert.Contains("\"operatingSystem\"", lines[0][6]);
		var errors = lines.Where(l => l[1] == "E" && l[5] == "Text").ToArray();
		// The wizard log keeps the repeated error once, so three WriteError calls leave two Text
		// errors.
		Assert.Equal(2, errors.Length);
		// The payload column starts with a space, while the hash in column 4 is taken from the
		// JSON without it.
		Assert.Equal($" {{\"text\":\"{error}\"}}", errors[0][6]);
		Assert.Equal(ApplicationLogHashHelper.GetHash($"{{\"text\":\"{error}\"}}"), errors[0][4]);
		Assert.Contains(otherError, errors[1][6]);
		Assert.DoesNotContain(lines, l => l[1] == "D");
		Assert.Equal("{\"text\":\"Step 1 done\"}", lines.Single(l => l[1] == "I" && l[6].Contains("Step")).Last());
		Assert.Equal("Stop", lines.Last()[5]);

		var errorsFile = Lines(Path.Combine(Path.GetDirectoryName(test.WizardLogPath)!, "Wizard.Errors.log"));
		Assert.Equal(errors.Select(l => l[6]), errorsFile.Where(l => l[5] == "Text").Select(l => l[6]));
	}

	[Fact]
	public void SettingsAreUpdatedOnACopyMergedAndReadBack()
	{
		var reported = new List<string>();
		var original = new DynamicSettings("{ \"database\": { \"name\": \"Core\" }, \"hosts\": [\"a\", \"b\"] }", reported.Add);

		// Update returns a new object; a dotted path creates missing levels and a null value
		// removes the key.
		var updated = original.Update("database.server.port", 5432).Update("database.name", null);
		Assert.Equal("Core", original.Get<string>("database.name"));
		Assert.False(original.Contains("database.server"));
		Assert.Equal(5432, updated.Get<int>("database.server.port"));
		Assert.False(updated.Contains("database.name"));

		// Merging replaces the hosts array rather than appending to it, and keeps keys the merged
		// JSON lacks.
		var merged = updated.Merge("{ \"hosts\": [\"c\"], \"reporting\": { \"enabled\": true } }");
		Assert.Equal(new[] { "c" }, merged.GetArray<string>("hosts"));
		Assert.True(merged.Get<bool>("reporting.enabled"));
		Assert.Equal(5432L, merged.Get("database.server.port"));
		Assert.Empty(merged.GetArray<string>("missing"));
		Assert.Empty(reported);

		// Reading an array as an int gives 0 and calls the report callback once; the missing key
		// above was not reported.
		Assert.Equal(0, merged.Get<int>("hosts"));
		Assert.Single(reported);
	}
}

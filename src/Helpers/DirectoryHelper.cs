using System;
using System.IO;

namespace Oblatix.ManicTime.ServerWizard.Helpers;

public static class DirectoryHelper
{
	public static void EnsureDirectoryExist(string directory)
	{
		Directory.CreateDirectory(directory);
	}

	/// <summary>
	/// Deletes the folder with all it holds, then creates it empty.
	/// </summary>
	public static void EnsureCleanDirectoryExist(string directory)
	{
		if (Directory.Exists(directory))
			Directory.Delete(directory, true);

		Directory.CreateDirectory(directory);
	}

	/// <summary>
	/// Compares full paths without trailing separators, ignoring case as Windows does.
	/// </summary>
	public static bool PathEquals(string path1, string path2)
	{
		return string.Equals(
			Path.TrimEndingDirectorySeparator(Path.GetFullPath(path1)),
			Path.TrimEndingDirectorySeparator(Path.GetFullPath(path2)),
			StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>
	/// Copies the folder's files and subfolders into the destination; a missing source copies
	/// nothing. With deleteSourceDir the source is deleted afterwards.
	/// </summary>
	public static void CopyDirectory(string sourceDir, string destinationDir, bool overwrite, bool deleteSourceDir)
	{
		if (!Directory.Exists(sourceDir))
			return;

		Directory.CreateDirectory(destinationDir);

		foreach (var file in Directory.GetFiles(sourceDir))
			File.Copy(file, Path.Combine(destinationDir, Path.GetFileName(file)), overwrite);

		foreach (var directory in Directory.GetDirectories(sourceDir))
			CopyDirectory(directory, Path.Combine(destinationDir, Path.GetFileName(directory)), overwrite, false);

		if (deleteSourceDir)
			Directory.Delete(sourceDir, true);
	}

	/// <summary>
	/// Moves what the source holds into the destination, which may already exist and may be on
	/// another volume; the source is gone afterwards.
	/// </summary>
	public static void MoveDirectory(string sourceDir, string destinationDir)
	{
		CopyDirectory(sourceDir, destinationDir, overwrite: true, deleteSourceDir: true);
	}
}

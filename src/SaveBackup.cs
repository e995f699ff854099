using System.Globalization;
using BepInEx.Logging;
using HarmonyLib;

namespace Elrivia.Campfire;

// What Valheim is about to delete, move or replace is copied to DataDir/campfire-backups first;
// a copy that fails throws, so the action does not run.
[HarmonyPatch]
internal static class SaveBackup
{
	internal static string DataDir;

	[HarmonyPrefix, HarmonyPatch(typeof(SaveSystem), nameof(SaveSystem.Delete))]
	static void Delete(SaveFile file) => Copy(file);

	[HarmonyPrefix, HarmonyPatch(typeof(SaveSystem), nameof(SaveSystem.MoveSource))]
	static void MoveSource(SaveFile file) => Copy(file);

	// A restore replaces the save that the backup belongs to.
	[HarmonyPrefix, HarmonyPatch(typeof(SaveSystem), nameof(SaveSystem.RestoreBackup))]
	static void RestoreBackup(SaveFile backup)
	{
		foreach (var save in Enum.GetValues<SaveDataType>().SelectMany(SaveSystem.GetSavesByType))
			if (!save.IsDeleted && save.BackupFiles.Contains(backup)) Copy(save.PrimaryFile);
	}

	static void Copy(SaveFile file)
	{
		string dir = Directory.CreateDirectory(Path.Combine(DataDir, "campfire-backups")).FullName;
		string stamp = DateTime.Now.ToString("yyyyMMdd-HHmmss-fffffff", CultureInfo.InvariantCulture);
		foreach (string path in file.AllPaths) File.Copy(path, Path.Combine(dir, stamp + "_" + Path.GetFileName(path)));
	}
}

internal static class Log
{
	static ManualLogSource _source;

	internal static void Bind(ManualLogSource source) => _source = source;
	internal static void Info(string message) => _source.LogInfo(message);
	internal static void Warn(string message) => _source.LogWarning(message);
}

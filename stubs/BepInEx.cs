// Stand-in for BepInEx: plugin attributes, BaseUnityPlugin with its config and logger, a chainloader,
// and HarmonyX's UnpatchSelf over the real Harmony.
using System.Globalization;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using IniParser;
using IniParser.Model;
using UnityEngine;

namespace BepInEx
{
	public class BepInPlugin(string GUID, string Name, string Version) : Attribute { public readonly string GUID = GUID, Name = Name; }
	public class BepInDependency(string DependencyGUID, BepInDependency.DependencyFlags Flags) : Attribute { public enum DependencyFlags { SoftDependency = 2 } }

	public class BaseUnityPlugin : MonoBehaviour
	{
		static BepInPlugin Info(object plugin) => plugin.GetType().GetCustomAttribute<BepInPlugin>();
		ConfigFile _config;
		/// <summary>
		/// The config file lives under Application.persistentDataPath in this stub, unlike BepInEx,
		/// which keeps it in its own config folder under the game's directory.
		/// </summary>
		public ConfigFile Config => _config ??= new(Path.Combine(Application.persistentDataPath, "BepInEx/config", Info(this).GUID + ".cfg"));
		/// <summary>
		/// Each read makes a new log source here, unlike BepInEx, which gives each plugin one
		/// Logger for its lifetime.
		/// </summary>
		protected ManualLogSource Logger => new(Info(this).Name);
	}

	public static class Chainloader
	{
		public static GameObject Load(params Assembly[] plugins)
		{
			var manager = new GameObject("BepInEx");
			UnityEngine.Object.DontDestroyOnLoad(manager);
			foreach (var t in plugins.SelectMany(a => a.GetTypes()).Where(t => t.IsDefined(typeof(BepInPlugin)))) manager.AddComponent(t);
			return manager;
		}
	}
}

namespace BepInEx.Logging
{
	public class ManualLogSource(string name)
	{
		public void LogInfo(object data) => Console.WriteLine($"[Info:{name}] {data}");
		public void LogWarning(object data) => Console.WriteLine($"[Warning:{name}] {data}");
	}
}

namespace BepInEx.Configuration
{
	public sealed class ConfigEntry<T>(ConfigFile file, string section, string key)
	{
		public T Value
		{
			get => (T)Convert.ChangeType(file.data[section][key], typeof(T), CultureInfo.InvariantCulture);
			set { file.data[section][key] = Convert.ToString(value, CultureInfo.InvariantCulture); file.Save(); }
		}
	}

	public class ConfigFile(string path)
	{
		static readonly FileIniDataParser ini = new() { Parser = { Configuration = { CommentString = "#" } } };
		internal IniData data = new() { Configuration = ini.Parser.Configuration };

		public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
		{
			Reload();
			string text = Convert.ToString(defaultValue, CultureInfo.InvariantCulture);
			data.Sections.AddSection(section);
			if (!data[section].ContainsKey(key)) data[section].AddKey(key, text);
			data[section].GetKeyData(key).Comments = ["# " + description, " Default value: " + text];
			Save();
			return new(this, section, key);
		}

		public void Reload()
		{
			// Values only: keys missing from the file keep theirs.
			foreach (var section in File.Exists(path) ? ini.ReadFile(path).Sections : [])
			{
				data.Sections.AddSection(section.SectionName);
				foreach (var key in section.Keys) data[section.SectionName][key.KeyName] = key.Value;
			}
		}

		internal void Save()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			ini.WriteFile(path, data);
		}
	}
}

namespace HarmonyLib
{
	public static class HarmonyX
	{
		public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
	}
}

// Stand-in for BepInEx: plugin attributes, BaseUnityPlugin with its config file and logger, a
// chainloader, and HarmonyX's UnpatchSelf over the real Harmony.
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
        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new(Path.Combine(Application.persistentDataPath, "BepInEx", "config", info.GUID + ".cfg"));
            Logger = new(info.Name);
        }
    }

    public static class Chainloader
    {
        // Adds the plugin classes to one object that outlives scene changes.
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
    public abstract class ConfigEntryBase(string section, string key, string description)
    {
        internal readonly string section = section, key = key, description = description;
        internal string defaultText;
        internal abstract string Text { get; set; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        readonly ConfigFile file;
        T value;
        internal ConfigEntry(ConfigFile file, string section, string key, T value, string description) : base(section, key, description) =>
            (this.file, this.value, defaultText) = (file, value, Convert.ToString(value, CultureInfo.InvariantCulture));
        public T Value { get => value; set { this.value = value; file.Save(); } }
        internal override string Text
        {
            get => Convert.ToString(value, CultureInfo.InvariantCulture);
            set => this.value = (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    // An .ini file: each entry under its section, its description and default above it.
    public class ConfigFile(string path)
    {
        readonly List<ConfigEntryBase> entries = new();
        readonly FileIniDataParser ini = new() { Parser = { Configuration = { CommentString = "#" } } };

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var e = new ConfigEntry<T>(this, section, key, defaultValue, description);
            entries.Add(e);
            Reload();
            Save();
            return e;
        }

        public void Reload()
        {
            var data = File.Exists(path) ? ini.ReadFile(path) : new IniData();
            foreach (var e in entries) e.Text = data[e.section]?[e.key] ?? e.Text;
        }

        internal void Save()
        {
            var data = new IniData { Configuration = ini.Parser.Configuration };
            foreach (var e in entries)
            {
                data.Sections.AddSection(e.section);
                data[e.section].AddKey(e.key, e.Text);
                data[e.section].GetKeyData(e.key).Comments = ["# " + e.description, " Default value: " + e.defaultText];
            }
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

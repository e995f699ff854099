using System.Reflection;
using BepInEx;
using Elrivia.Campfire;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Valheim's menu on a fresh data folder, then the plugin through the chainloader, as the host starts them.
sealed class Game : IDisposable
{
    public readonly string Data, Config;
    readonly GameObject _bepinex;

    public Game(string data, params string[] characters)
    {
        Application.persistentDataPath = Data = data ?? Directory.CreateTempSubdirectory().FullName;
        Config = Path.Combine(Data, "BepInEx/config/elrivia.campfire.cfg");
        foreach (var c in characters) Put("Characters/" + c.ToLower() + ".fch", c);
        // A new process would start with no card open.
        ((HashSet<string>)typeof(Plugin).Assembly.GetType("Elrivia.Campfire.SavesView").GetField("_open", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        new GameObject("menu").AddComponent<FejdStartup>();
        Loop.Step();
        _bepinex = Chainloader.Load(typeof(Plugin).Assembly);
    }

    public static List<string> Screen => Loop.Screen();
    public static void Click(string label) => Loop.Step(() => Assert.True(Loop.Click(label), label));

    public void Put(string file, string text, int daysAgo = 0)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(file = Path.Combine(Data, file)));
        File.WriteAllText(file, text);
        File.SetLastWriteTime(file, DateTime.Now.AddDays(-daysAgo));
    }

    public void Unload()
    {
        UnityEngine.Object.Destroy(_bepinex);
        Loop.Step();
    }

    public void Dispose()
    {
        Unload();
        Environment.SetEnvironmentVariable("VALHEIM_CLOUD_BYTES", null);
        var end = SceneManager.LoadSceneAsync("end");
        while (!end.isDone) Loop.Step();
    }
}

using BepInEx;
using Elrivia.Campfire;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Valheim's menu on a data folder, then the plugin through the chainloader, as the host starts them.
sealed class Game : IDisposable
{
    public readonly string Data;
    readonly GameObject _bepinex;

    public Game(string data, params string[] characters)
    {
        for (var last = SceneManager.LoadSceneAsync(""); !last.isDone;) Loop.Step(); // the last test's scene goes
        Application.persistentDataPath = Data = data ?? Directory.CreateTempSubdirectory().FullName;
        foreach (var c in characters) Put("Characters/" + c.ToLower() + ".fch", c);
        // A new game starts with no save card open.
        ((HashSet<string>)typeof(SavesView).GetField("_open", (System.Reflection.BindingFlags)40).GetValue(null)).Clear();
        new GameObject("menu").AddComponent<FejdStartup>();
        Loop.Step();
        _bepinex = Chainloader.Load(typeof(Plugin).Assembly);
    }

    public string Config => File.ReadAllText(Data + "/BepInEx/config/elrivia.campfire.cfg");
    public static List<string> Screen => Loop.Screen();
    public static void Click(string label) => Loop.Step(() => Assert.True(Loop.Click(label), label));

    public void Put(string file, string text, int daysAgo = 0)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(file = Path.Combine(Data, file)));
        File.WriteAllText(file, text);
        File.SetLastWriteTime(file, DateTime.Now.AddDays(-daysAgo));
    }

    public void Dispose()
    {
        UnityEngine.Object.Destroy(_bepinex);
        Environment.SetEnvironmentVariable("VALHEIM_CLOUD_BYTES", null);
        Loop.Step();
    }
}

// Stand-in for the game's process with BepInEx, its screen and its input: builds Valheim's menu on
// DATA_FOLDER, then loads the plugin; reads a command a line and prints the screen after each.
using System.Reflection;
using BepInEx;
using UnityEngine;
using UnityEngine.SceneManagement;

Console.WriteLine(Host.Start(args[0]));
for (string line = ""; line != "quit" && (line = Console.ReadLine()) != null;) Console.WriteLine(Host.Do(line));

public static class Host
{
	static GameObject _bepinex;

	public static string Start(string data)
	{
		UnityEngine.Object.Destroy(_bepinex); // what an earlier start left goes
		for (var last = SceneManager.LoadSceneAsync(""); !last.isDone;) Loop.Step();
		Application.persistentDataPath = Path.GetFullPath(data);
		new GameObject("menu").AddComponent<FejdStartup>();
		Loop.Step();
		_bepinex = Chainloader.Load(Assembly.Load("Campfire"));
		return Do("frames 1");
	}

	public static string Do(string line)
	{
		var (cmd, arg) = (line.Split(' ')[0], line[(line.IndexOf(' ') + 1)..]);
		if (cmd == "quit") UnityEngine.Object.Destroy(_bepinex);
		string said = "";
		Loop.Step(cmd switch
		{
			"click" => () => said = Loop.Click(arg) ? "" : "no button " + arg + "\n",
			"type" => () => Loop.Type(arg),
			"press" => () => Loop.Press(arg.Split('+').Select(k => k == "ctrl" ? KeyCode.LeftControl : Enum.Parse<KeyCode>(k, true)).ToArray()),
			_ => null,
		});
		for (int i = cmd == "frames" ? int.Parse(arg) : 1; i > 1; i--) Loop.Step();
		return said + "----\n" + string.Join("\n", Loop.Screen()) + "\n----";
	}
}

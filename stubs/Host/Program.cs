// Stand-in for the game's process with BepInEx in it, its screen and its input device: builds
// Valheim's main menu on DATA_FOLDER, loads the plugin as BepInEx does once the menu is built, then
// reads one command a line and prints the screen as text after each.
using System.Reflection;
using BepInEx;
using UnityEngine;

Application.persistentDataPath = Path.GetFullPath(args[0]);
new GameObject("menu").AddComponent<FejdStartup>();
Loop.Step();
var bepinex = Chainloader.Load(Assembly.Load("Campfire"));
Loop.Step();
Print();
for (string line; (line = Console.ReadLine()) != null;)
{
    string[] cmd = line.Trim().Split(' ', 2);
    string arg = cmd.Length > 1 ? cmd[1] : "";
    switch (cmd[0])
    {
        case "click": Loop.Step(() => { if (!Loop.Click(arg)) Console.WriteLine("no button " + arg); }); break;
        case "type": Loop.Step(() => Loop.Type(arg)); break;
        case "press": Loop.Step(() => Loop.Press(arg.Split('+').Select(Key).ToArray())); break;
        case "frames": for (int i = int.Parse(arg); i > 0; i--) Loop.Step(); break;
        case "quit": UnityEngine.Object.Destroy(bepinex); Loop.Step(); Print(); return;
        default: Console.WriteLine("commands: click LABEL [#n], type TEXT, press ctrl+r, frames N, quit"); continue;
    }
    Print();
}

static KeyCode Key(string key) => key == "ctrl" ? KeyCode.LeftControl : Enum.Parse<KeyCode>(key, true);
static void Print() => Console.WriteLine("----\n" + string.Join("\n", Loop.Screen()) + "\n----");

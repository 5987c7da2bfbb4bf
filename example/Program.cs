// The example host: it does the loader's and the engine's part, and no more. It loads the game stand-in's level
// (players and host or guest from the arguments), creates the plug-in as BepInEx does, runs frames at about 60 a
// second and prints the overlay's text whenever it changes. One command a line: a KeyCode name presses that key
// for one frame, `pause` opens or closes the pause menu, `focus` takes the window's focus away or gives it back,
// `quit` quits as the game does.
using System;
using System.Collections.Concurrent;
using System.Threading;
using CrowdControl;
using UnityEngine;

int players = args.Length > 0 ? int.Parse(args[0]) : 1;
bool host = args.Length < 2 || args[1] != "guest";
Game.Level.Load(players, host);
new GameObject("BepInEx_Manager").AddComponent<CrowdControlMod>();

var commands = new ConcurrentQueue<string>();
new Thread(() =>
{
    string line;
    while ((line = Console.ReadLine()) != null) commands.Enqueue(line.Trim());
    commands.Enqueue("quit");
}) { IsBackground = true }.Start();

string shown = null;
bool focused = true;
while (true)
{
    while (commands.TryDequeue(out var command))
    {
        if (command == "quit")
        {
            EngineLoop.Quit();
            return;
        }
        if (command == "pause") Game.Level.TogglePause();
        else if (command == "focus") EngineLoop.SetFocus(focused = !focused);
        else if (Enum.TryParse(command, true, out KeyCode key) && Enum.IsDefined(key)) Input.Press(key);
        else if (command.Length > 0) Console.WriteLine($"Unknown command \"{command}\": a KeyCode name, pause, focus or quit.");
    }
    EngineLoop.Frame();
    var text = string.Join(" | ", GUI.Drawn);
    if (text != shown) Console.WriteLine("[Overlay] " + (shown = text));
    Thread.Sleep(16);
}

// The host's part of the Unity player (engine scenes are not written): builds the Boot and Game scenes' objects in
// code, runs the engine stand-in's frame loop, and feeds the game input from an optional script (--input FILE).
// The command line reaches the game unchanged through Environment.GetCommandLineArgs (-net URL, -lang, -vs...).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Norrerel.Client.Audio;
using Norrerel.Client.Core;
using Norrerel.Client.World;
using UnityEngine;
using UnityEngine.UIElements;

static class Player
{
    static readonly List<GameObject> scene = new List<GameObject>();

    static void Main(string[] args)
    {
        EngineHost.RegisterScene(Boot.SceneName, () => new GameObject("Boot").AddComponent<Boot>());
        EngineHost.RegisterScene("Game", BuildGame);
        EngineHost.ScreenText = UiHost.Dump;
        int at = Array.IndexOf(args, "--input");
        string[] script = at >= 0 && at + 1 < args.Length ? File.ReadAllLines(args[at + 1]) : null;

        EngineHost.Start(Boot.SceneName);
        if (script == null) { EngineHost.Run(); return; }
        foreach (string line in script)
        {
            if (EngineHost.QuitRequested) return;
            Do(line.Trim());
        }
        if (!EngineHost.QuitRequested) { Application.Quit(); EngineHost.Step(); }
    }

    // The Game scene as the editor would hold it: objects built inactive with their inspector fields set,
    // then woken in order, as a loaded scene is.
    static void BuildGame()
    {
        scene.Clear();

        var camera = Inactive("Main Camera");
        camera.tag = "MainCamera";
        var rig = camera.AddComponent<CameraRig>();
        var lights = SceneLights.Create(null);
        var stars = Inactive("Starfield").AddComponent<Starfield>();
        var environment = Inactive("Environment").AddComponent<SectorEnvironment>();
        environment.library = Placeholders();
        environment.targetCamera = rig.GetComponent<Camera>();
        environment.lights = lights;
        environment.starfield = stars;

        var hud = Document("HUD", "Hud", 0);
        var galaxy = Document("Galaxy", "Galaxy", 1);
        var boot = Document("Boot Screen", "Boot", 2);
        var signIn = Document("Sign-in", "SignIn", 3);
        var audio = Inactive("Audio").AddComponent<GameAudio>();

        var game = Inactive("Game").AddComponent<GameController>();
        game.models = ScriptableObject.CreateInstance<ModelLibrary>();
        game.cameraRig = rig;
        game.lights = lights;
        game.starfield = stars;
        game.environment = environment;
        game.gameAudio = audio;
        game.hudDocument = hud;
        game.galaxyDocument = galaxy;
        game.signInDocument = signIn;
        game.bootDocument = boot;
        game.shopUxml = View("Shop");
        game.readoutUxml = View("Readout");
        game.drillUxml = View("Drill");

        foreach (var go in scene) go.SetActive(true);
    }

    static GameObject Inactive(string name)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        scene.Add(go);
        return go;
    }

    static VisualTreeAsset View(string name) => VisualTreeAsset.FromFile(Path.Combine(AppContext.BaseDirectory, "Views", name + ".uxml"));

    // Each document has its own panel settings (GameController asks each for what is under the pointer).
    static UIDocument Document(string name, string view, float order)
    {
        var d = Inactive(name).AddComponent<UIDocument>();
        d.panelSettings = ScriptableObject.CreateInstance<PanelSettings>();
        d.panelSettings.scaleMode = PanelScaleMode.ScaleWithScreenSize;
        d.panelSettings.sortingOrder = order;
        d.visualTreeAsset = View(view);
        return d;
    }

    // The art is not in the repository: every shader and material slot holds a blank placeholder of its name.
    static EnvironmentLibrary Placeholders()
    {
        var library = ScriptableObject.CreateInstance<EnvironmentLibrary>();
        foreach (var f in typeof(EnvironmentLibrary).GetFields())
            if (f.FieldType == typeof(Shader)) f.SetValue(library, Shader.Find("Norrerel/" + f.Name));
            else if (f.FieldType == typeof(Material)) f.SetValue(library, new Material(Shader.Find("Norrerel/Station")) { name = f.Name });
        return library;
    }

    // One script line: wait SECONDS | click NAME (or shown TEXT) | type NAME (or "PLACEHOLDER") TEXT | slide NAME (or VALUE) VALUE
    // | key KEYNAME (or a chord, LeftShift+K) | point X Y [right] | drag X1 Y1 X2 Y2 | wheel X Y NOTCHES | screen | # comment
    static void Do(string line)
    {
        if (line.Length == 0 || line[0] == '#') return;
        string[] w = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries), a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        bool done = true;
        switch (w[0])
        {
            case "wait":
                int rate = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
                EngineHost.Run(Math.Max(1, (int)(Number(w[1]) * rate)));
                return;
            case "click": done = UiHost.ClickByName(line.Substring(6).Trim()); break;
            case "type":
                // A name or placeholder of several words is written in quotes: type "Örn. 250" 900
                var t = w[1][0] == '"' ? line.Substring(line.IndexOf('"') + 1).Split('"', 2) : new[] { w[1], w.Length > 2 ? w[2] : "" };
                done = UiHost.Type(t[0], t[1].Trim());
                break;
            case "slide": done = UiHost.Slide(w[1], Number(w[2])); break;
            case "key":
                // The keys before the last are held while it is pressed.
                var keys = Array.ConvertAll(w[1].Split('+'), k => Enum.Parse<KeyCode>(k, true));
                var key = keys[^1];
                foreach (var k in keys) EngineHost.SetKey(k, true);
                UiHost.Key(key);
                EngineHost.Run(1);
                foreach (var k in keys) EngineHost.SetKey(k, false);
                break;
            case "point":
                int button = a.Length > 3 && a[3] == "right" ? 1 : 0;
                EngineHost.SetMousePosition(new Vector2(Number(a[1]), Number(a[2])));
                EngineHost.SetMouseButton(button, true);
                EngineHost.Run(1);
                EngineHost.SetMouseButton(button, false);
                break;
            case "drag":
                // Pressed at the first point, moved to the second over 10 frames, released there.
                Vector2 from = new Vector2(Number(a[1]), Number(a[2])), to = new Vector2(Number(a[3]), Number(a[4]));
                EngineHost.SetMousePosition(from);
                EngineHost.SetMouseButton(0, true);
                for (int i = 1; i <= 10; i++) { EngineHost.Run(1); EngineHost.SetMousePosition(Vector2.Lerp(from, to, i / 10f)); }
                EngineHost.Run(1);
                EngineHost.SetMouseButton(0, false);
                break;
            case "wheel":
                // Turned with the pointer at that screen point: Input.mouseScrollDelta.y for one frame (negative toward the user).
                EngineHost.SetMousePosition(new Vector2(Number(a[1]), Number(a[2])));
                EngineHost.AddScroll(new Vector2(0f, Number(a[3])));
                break;
            case "screen": Console.Write(UiHost.Dump()); return;
            default: Console.Error.WriteLine("input: unknown command: " + line); return;
        }
        if (!done) Console.Error.WriteLine("input: nothing shown and enabled to take: " + line);
        EngineHost.Run(1);
    }

    static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);
}

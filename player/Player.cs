/*
 * Hosts the app headlessly: the constructor readies a fresh engine, registers the scene tables and
 * loads Boot, and Main then feeds each line of standard input to Execute until input ends or
 * Execute returns false. Execute parses a command word and its argument, drives the engine
 * (waiting, loading a scene, tapping, typing, swiping, showing a QR code to the camera or speaking
 * to the microphone), then prints any URLs the app opened since the last command. Show prints the
 * active scene as an indented tree of active objects, each annotated by Describe with the UI state
 * it carries.
 */
extern alias zxingnet;
// The host's part, as Unity's player is for the app: registers the scene and prefab tables (player/scenes.txt),
// loads Boot, runs frames, and reads commands from standard input, one a line, printing what they show.
// Nothing job-specific lives here: the app's classes do the work.
using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Player
{
    readonly TextWriter m_Out;
    /// <summary>
    /// How many entries of Application.OpenedUrls have already been printed, so each command
    /// reports only the URLs opened since the last one.
    /// </summary>
    int m_UrlsShown;

    /// <summary>The project's folder: the one holding player/scenes.txt and data/.</summary>
    public static string RootFolder
    {
        get
        {
            // Climbs from the executable's folder to the first ancestor holding player/scenes.txt,
            // so the player runs from any build folder under the project; if no ancestor has it,
            // the getter throws.
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
                if (File.Exists(Path.Combine(dir.FullName, "player", "scenes.txt"))) return dir.FullName;
            throw new DirectoryNotFoundException("player/scenes.txt not found above " + AppDomain.CurrentDomain.BaseDirectory);
        }
    }

    /// <summary>Starts the app: a fresh engine whose saved state lives in persistentDataPath, then Boot.</summary>
    public Player(string persistentDataPath, TextWriter output)
    {
        m_Out = output;
        System.Reflection.Assembly.Load("Assembly-CSharp");
        EngineHost.Reset(persistentDataPath);
        // AssetBundleManager loads bundles from Application.dataPath/AssetBundles, so this must be
        // set before Boot loads.
        Application.dataPath = Path.Combine(RootFolder, "data");
        SceneBuilder.Register(File.ReadAllText(Path.Combine(RootFolder, "player", "scenes.txt")));
        EngineHost.LoadSceneNow("Boot");
    }

    /// <summary>Runs one command; false after quit.</summary>
    public bool Execute(string line)
    {
        line = line.Trim();
        // Blank lines and lines starting with # are skipped without an echo, so command scripts
        // can hold comments.
        if (line.Length == 0 || line.StartsWith("#")) return true;
        m_Out.WriteLine("> " + line);
        // Splits once: "type Field hello world" gives the command "type" and the argument "Field
        // hello world".
        var parts = line.Split(new[] { ' ' }, 2);
        string arg = parts.Length > 1 ? parts[1].Trim() : "";
        switch (parts[0])
        {
            case "wait":
                // Invariant culture makes "0.5" parse the same under any locale; text that is not
                // a number throws out of Execute.
                EngineHost.Run(float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture));
                break;
            case "show":
                Show();
                break;
            case "load":
                // A null operation means the scene can't be loaded; a frame still runs either way.
                if (SceneManager.LoadSceneAsync(arg) == null) m_Out.WriteLine($"no scene {arg}");
                EngineHost.Frame();
                break;
            case "tap":
                Act(arg, go => PointerInput.Tap(go));
                break;
            case "type":
                var typed = arg.Split(new[] { ' ' }, 2);
                // The first word names the object and the rest is the text; "type Field" types "".
                Act(typed[0], go => PointerInput.Type(go, typed.Length > 1 ? typed[1] : ""));
                break;
            case "swipe":
                var swiped = arg.Split(' ');
                string way = swiped.Last();
                // The last word is the direction: "swipe List up" swipes by (0, 400), "down" by
                // (0, -400), "left" by -400, and any other word by +400 horizontally.
                Act(swiped[0], go => way == "up" || way == "down" ? PointerInput.Swipe(go, 0f, way == "up" ? 400f : -400f) : PointerInput.Swipe(go, way == "left" ? -400f : 400f));
                break;
            case "qr":
                ShowQrCode(arg);
                EngineHost.Frame();
                break;
            case "say":
                if (!MicrophoneFeed.Say(arg)) m_Out.WriteLine("no one listens");
                EngineHost.Frame();
                break;
            case "quit":
                Application.Quit();
                return false;
            default:
                m_Out.WriteLine("unknown command: " + parts[0]);
                break;
        }
        foreach (var url in Application.OpenedUrls.Skip(m_UrlsShown)) m_Out.WriteLine("opened " + url);
        m_UrlsShown = Application.OpenedUrls.Count;
        // Also false when the app asked to quit on its own.
        return !EngineHost.QuitRequested;
    }

    /// <summary>Puts a QR code of the text before the camera (made with ZXing.Net's writer).</summary>
    static void ShowQrCode(string text)
    {
        var writer = new zxingnet::ZXing.BarcodeWriterPixelData
        {
            Format = zxingnet::ZXing.BarcodeFormat.QR_CODE,
            Options = new zxingnet::ZXing.Common.EncodingOptions { Width = 600, Height = 600, Margin = 1 },
        };
        var image = writer.Write(text);
        var pixels = new Color32[image.Width * image.Height];
        for (int y = 0; y < image.Height; y++)
            for (int x = 0; x < image.Width; x++)
            {
                // Four bytes per pixel: for a 600-wide image, pixel (2, 1) starts at byte (600 +
                // 2) * 4 = 2408 and lands in row 598 of the output.
                int i = (y * image.Width + x) * 4;
                // Unity's pixel rows run bottom to top; the writer's BGRA rows run top to bottom.
                pixels[(image.Height - 1 - y) * image.Width + x] = new Color32(image.Pixels[i + 2], image.Pixels[i + 1], image.Pixels[i], image.Pixels[i + 3]);
            }
        CameraFeed.Show(pixels, image.Width, image.Height);
    }

    void Act(string name, Func<GameObject, bool> action)
    {
        // GameObject.Find returns only active objects, which is why a miss is reported as "no
        // active object".
        var go = GameObject.Find(name);
        if (go == null) m_Out.WriteLine($"no active object {name}");
        else if (!action(go)) m_Out.WriteLine($"{name} did not respond");
        // A frame runs even when the object is missing or did not respond, so later commands see
        // the same timing.
        EngineHost.Frame();
    }

    void Show()
    {
        m_Out.WriteLine($"[{SceneManager.GetActiveScene().name}]");
        foreach (var root in EngineHost.RootObjects()) Show(root, 1);
    }

    void Show(GameObject go, int depth)
    {
        // An inactive object hides its whole subtree, since its children are never visited.
        if (!go.activeInHierarchy) return;
        // Two spaces per level; roots are at depth 1.
        m_Out.WriteLine(new string(' ', depth * 2) + go.name + Describe(go));
        foreach (Transform child in go.transform) Show(child.gameObject, depth + 1);
    }

    static string Describe(GameObject go)
    {
        var sb = new StringBuilder();
        var input = go.GetComponent<InputField>();
        if (input != null) sb.Append($" [input \"{input.text}\"]");
        var text = go.GetComponent<Text>();
        // The label inside an InputField is skipped since the field's text is already shown;
        // newlines are escaped so each object stays on one line.
        if (text != null && input == null) sb.Append($" \"{text.text.Replace("\n", "\\n")}\"");
        var toggle = go.GetComponent<Toggle>();
        if (toggle != null) sb.Append(toggle.isOn ? " [x]" : " [ ]").Append(toggle.interactable ? "" : " (off)");
        var button = go.GetComponent<Button>();
        if (button != null) sb.Append(button.interactable ? " <button>" : " <button off>");
        var slider = go.GetComponent<Slider>();
        // "0.##" prints 0.5 as "0.5", 1 as "1" and 0.333 as "0.33".
        if (slider != null) sb.Append($" <slider {slider.value:0.##}>");
        var image = go.GetComponent<Image>();
        if (image != null && image.sprite != null) sb.Append($" (image {image.sprite.name})");
        var line = go.GetComponent<LineRenderer>();
        if (line != null) sb.Append($" (line of {line.positionCount} points)");
        var raw = go.GetComponent<RawImage>();
        if (raw != null && raw.texture != null) sb.Append($" (image {raw.texture.name})");
        return sb.ToString();
    }

    static int Main(string[] args)
    {
        string persistent = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "EnglishStudyPlayer");
        // A flag needs a following value; a trailing flag without one is ignored, and i++ steps
        // over the value read.
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--persistent") persistent = Path.GetFullPath(args[++i]);
            else if (args[i] == "--log") Debug.LogPath = args[++i];
        }
        Debug.isDebugBuild = args.Contains("--debug-build");
        var player = new Player(persistent, Console.Out);
        string line;
        while ((line = Console.ReadLine()) != null)
            if (!player.Execute(line)) break;
        return 0;
    }
}

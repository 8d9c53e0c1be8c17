using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;
using Evrerel.Interface;
using Evrerel.SolarWalk;

// The start: does the host player's part. It builds the scene, then reads commands, one a line,
// from the file named as its argument or from standard input, feeding the engine's input and frames:
//   frames N | tap X Y | tap PATH | drag X1 Y1 X2 Y2 | pinch X Y FACTOR | wheel X Y DELTA
//   key NAME (escape is the back key) | type TEXT (into the edit field on screen) | screen | quit
//   url LINK | notification JSON (opened by the user) | shortcut TYPE: delivered as the platform would
// Screen points are pixels from the lower-left corner, as the engine's. With --tv first, it builds
// the app's TV variant (StartScene.BuildTv); the arrow keys are the remote's D-pad, and return,
// space, menu and escape its Click, Play, Menu and Back buttons.
// With --url LINK or --shortcut TYPE first, the app is launched by that link or shortcut.
public static class Program {
    public static int Main(string[] args) {
        bool tv = args.Length > 0 && args[0] == "--tv";
        bool launch = args.Length > 1 && (args[0] == "--url" || args[0] == "--shortcut");
        if (tv) {
            StartScene.BuildTv();
        } else {
            StartScene.Build();
        }
        // Handed over as the platform does at launch, before the first frame: the link to the URL
        // manager, which keeps it for the app; the shortcut as a message to the interface object
        // (InterfaceScript keeps it and acts on it at its start).
        if (launch && args[0] == "--url") {
            OpenURLManager.Instance.Launch(args[1]);
        } else if (launch) {
            typeof(InterfaceScript).GetMethod("OnShortcutBroadcastCall", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(GameObject.Find("Interface").GetComponent<InterfaceScript>(), new object[] { args[1] });
        }
        int file = tv ? 1 : launch ? 2 : 0;
        using (TextReader input = args.Length > file ? File.OpenText(args[file]) : Console.In) {
            Run(input, Console.Out);
        }
        return 0;
    }

    const int Steps = 10;

    public static void Run(TextReader input, TextWriter output) {
        string line;
        while ((line = input.ReadLine()) != null) {
            string[] w = line.Trim().Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0 || w[0].StartsWith("#")) {
                continue;
            }
            output.WriteLine("> " + line.Trim());
            switch (w[0]) {
            case "frames":
                Frames(int.Parse(w[1]));
                break;
            case "tap":
                float x;
                Vector2 p = !float.TryParse(w[1], NumberStyles.Float, CultureInfo.InvariantCulture, out x) ? Centre(line.Trim().Substring(4).Trim()) : new Vector2(x, F(w[2]));
                Mouse(p, true);
                Mouse(p, false);
                break;
            case "drag":
                Vector2 from = new Vector2(F(w[1]), F(w[2])), to = new Vector2(F(w[3]), F(w[4]));
                for (int i = 0; i <= Steps; i++) {
                    Mouse(Vector2.Lerp(from, to, (float)i / Steps), true);
                }
                Mouse(to, false);
                break;
            case "pinch":
                Pinch(new Vector2(F(w[1]), F(w[2])), F(w[3]));
                break;
            case "wheel":
                Input.SetMouse(new Vector2(F(w[1]), F(w[2])), false, false);
                Input.SetAxis("Mouse ScrollWheel", F(w[3]));
                Frames(1);
                Input.SetAxis("Mouse ScrollWheel", 0);
                Frames(1);
                break;
            case "key":
                KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), w[1], true);
                Input.SetKey(key, true);
                Frames(1);
                Input.SetKey(key, false);
                Frames(1);
                break;
            case "type":
                EditText edit = UnityEngine.Object.FindObjectOfType<EditText>();
                if (edit == null) {
                    Debug.LogError("type: no edit field on screen");
                } else {
                    edit.SetText(line.Trim().Substring(4).Trim());
                }
                Frames(1);
                break;
            case "url":
                OpenURLManager.Instance.Open(w[1]);
                break;
            case "notification":
                Singleton<NotificationScript>.Instance.OnNotificationReceived(line.Trim().Substring(12).Trim());
                break;
            case "shortcut":
                Singleton<NotificationScript>.Instance.OnShortcut(w[1]);
                break;
            case "screen":
                PrintScreen(output);
                break;
            case "quit":
                EngineLoop.Quit();
                return;
            default:
                output.WriteLine("unknown command: " + w[0]);
                break;
            }
        }
    }

    public static void Frames(int n) {
        for (int i = 0; i < n; i++) {
            EngineLoop.Frame();
        }
    }

    static float F(string s) {
        return float.Parse(s, CultureInfo.InvariantCulture);
    }

    // One frame with the mouse at p, the left button held or not.
    static void Mouse(Vector2 p, bool held) {
        Input.SetMouse(p, held, false);
        Frames(1);
    }

    // Two fingers either side of the centre, moved apart (FACTOR > 1) or together over some frames.
    static void Pinch(Vector2 centre, float factor) {
        float start = 100, end = 100 * factor;
        Vector2[] last = new Vector2[2];
        for (int i = 0; i <= Steps + 1; i++) {
            float d = Mathf.Lerp(start, end, Math.Min(i, Steps) / (float)Steps);
            Touch[] touches = new Touch[2];
            for (int f = 0; f < 2; f++) {
                Vector2 pos = centre + new Vector2(f == 0 ? -d : d, 0);
                TouchPhase phase = i == 0 ? TouchPhase.Began : i > Steps ? TouchPhase.Ended : TouchPhase.Moved;
                touches[f] = new Touch { fingerId = f, position = pos, deltaPosition = i == 0 ? Vector2.zero : pos - last[f], phase = phase };
                last[f] = pos;
            }
            Input.SetTouches(touches);
            Frames(1);
        }
        Input.SetTouches();
        Frames(1);
    }

    // The centre of the control at that GameObject path.
    static Vector2 Centre(string path) {
        GameObject go = GameObject.Find(path);
        Control c = go != null ? go.GetComponent<Control>() : null;
        if (c == null) {
            Debug.LogError("tap: no control at " + path);
            return new Vector2(-1, -1);
        }
        return new Vector2(Screen.width, Screen.height) / 2 + c.get_position();
    }

    // Every active, visible control, depth first in scene order: path, rectangle (x y width height,
    // from the lower-left corner) and text; then what OnGUI drew.
    public static void PrintScreen(TextWriter output) {
        foreach (GameObject root in EngineLoop.GetRootGameObjects()) {
            Print(root.transform, root.name, output);
        }
        // What OnGUI drew last frame (the frame-rate meter), turned to the same corner.
        foreach (KeyValuePair<Rect, string> item in GUI.Drawn) {
            Rect r = item.Key;
            output.WriteLine(string.Format(CultureInfo.InvariantCulture, "GUI  [{0:0} {1:0} {2:0} {3:0}]  \"{4}\"",
                r.x, Screen.height - r.y - r.height, r.width, r.height, item.Value));
        }
    }

    static void Print(Transform t, string path, TextWriter output) {
        if (!t.gameObject.activeInHierarchy) {
            return;
        }
        Control c = t.GetComponent<Control>();
        if (c != null && c.enabled && c.finalAlpha > 0) {
            Vector2 centre = new Vector2(Screen.width, Screen.height) / 2 + c.get_position();
            Vector2 size = c.size;
            string line = string.Format(CultureInfo.InvariantCulture, "{0}  [{1:0} {2:0} {3:0} {4:0}]", path,
                centre.x - size.x / 2, centre.y - size.y / 2, size.x, size.y);
            SpriteText text = c as SpriteText;
            if (text != null && !string.IsNullOrEmpty(text.Text)) {
                line += "  \"" + text.Text.Replace("\n", "\\n") + "\"";
            }
            TextDrum drum = c as TextDrum;
            if (drum != null && drum.GetString != null) {
                line += "  \"" + drum.GetString(drum.CurrentIndex) + "\"";
            }
            output.WriteLine(line);
        }
        for (int i = 0; i < t.childCount; i++) {
            Transform child = t.GetChild(i);
            Print(child, path + "/" + child.name, output);
        }
    }
}

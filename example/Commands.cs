/*
 * Turns each text command into simulated engine input, then steps the engine and returns what was
 * printed meanwhile. Run sends Console output to a buffer, splits the line into words and hands
 * them to Execute. Execute does one of four things: it changes Input state, sets a named UI
 * component through Deliver, fires pointer handlers on a named shown object, or edits the
 * simulated user on the chosen tracker. It then runs frames, one unless the command says
 * otherwise. A bad line prints the usage text or an ArgumentException message, and one frame still
 * runs. Ended is true when quit was given or EngineLoop.QuitRequested is set, and it stops both
 * Execute's frame loop and Program's reading.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Stubs;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The user's side of the start: each input line becomes input for the engine, then frames run.
/// </summary>
public static class Commands
{
    /// <summary>
    /// Printed when a line fails to parse, either as a FormatException or as an
    /// IndexOutOfRangeException from a missing word; each entry matches a case in Execute or
    /// SetUser.
    /// </summary>
    public const string Usage = "commands: frames N, key ctrl+w, slider NAME V, type NAME TEXT, toggle NAME on|off,"
        + " click|enter|exit NAME, drag NAME DX DY, mouse X Y [click], head X Y Z RX RY RZ, gaze X Y|off,"
        + " presence away|present, unplug, plug, show, quit";

    /// <summary>
    /// Set only by the "quit" command and cleared at the start of every Run.
    /// </summary>
    static bool quit;

    /// <summary>True after "quit" (until the next line) or Application.Quit.</summary>
    public static bool Ended
    {
        get { return quit || EngineLoop.QuitRequested; }
    }

    /// <summary>
    /// Runs one input line and the frames it implies, and returns what was printed meanwhile.
    /// Blank lines and lines starting with # are skipped.
    /// </summary>
    public static string Run(string line)
    {
        // Cleared first, so a quit from the previous line does not cut short this line's frames.
        quit = false;
        var output = new StringWriter();
        // The previous writer is kept so that finally can restore it even when a command throws
        // something not caught below.
        TextWriter console = Console.Out;
        Console.SetOut(output);
        // SetOut wraps the writer in a synchronized one, which a Debug.Log on a worker thread also
        // writes through, so the text is read under its lock.
        TextWriter synchronizedOutput = Console.Out;
        try
        {
            // Runs of spaces count as one separator, so "frames  3" and "frames 3" give the same
            // words. The trimmed full line is passed as well, because "type" needs its text with
            // the inner spaces kept.
            string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length > 0 && !words[0].StartsWith("#"))
            {
                Execute(words, line.Trim());
            }
        }
        catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
        {
            // Shown, Component and Pointer raise ArgumentException with a readable message. Parse
            // failures and missing words print the usage instead. A frame still runs, so the
            // engine keeps advancing after a bad line.
            Console.WriteLine(e is ArgumentException ? e.Message : Usage);
            EngineLoop.Frame();
        }
        finally
        {
            Console.SetOut(console);
        }
        lock (synchronizedOutput)
        {
            return output.ToString();
        }
    }

    /// <summary>
    /// Carries out one command, then runs frames until the count is reached or Ended turns true.
    /// The count is 1 by default; "frames N" sets it, and drag, show and quit set it to 0 because
    /// they run their own frames or none. For example, "frames 3" runs three frames, but stops
    /// after the second if Application.Quit was requested during it.
    /// </summary>
    static void Execute(string[] w, string line)
    {
        int frames = 1;
        switch (w[0])
        {
            case "frames":
                // A zero or negative N runs no frames. A non-number throws FormatException, which
                // Run reports as usage.
                frames = int.Parse(w[1], CultureInfo.InvariantCulture);
                break;
            case "key":
                // "ctrl+w" is split at + into "ctrl" and "w", which ParseKey maps to LeftControl
                // and W; both are passed to Input.PressKeys together.
                Input.PressKeys(w[1].Split('+').Select(ParseKey).ToArray());
                break;
            case "slider":
                Slider slider = Component<Slider>(w[1]);
                float value = Number(w[2]);
                // The number is parsed outside Deliver, so a bad value prints usage, while an
                // exception from the slider's listeners is only logged.
                Deliver(() => slider.value = value);
                break;
            case "type":
                InputField field = Component<InputField>(w[1]);
                // The trimmed line is split into at most three parts so the text keeps its inner
                // spaces: "type inputFieldX 12 5" gives the text "12 5". With no text after the
                // name, the field is set to an empty string.
                string[] parts = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
                // The field reports focus only while its text changes, so handlers that check
                // isFocused see the change as typed.
                field.isFocused = true;
                Deliver(() => field.text = parts.Length > 2 ? parts[2] : "");
                field.isFocused = false;
                break;
            case "toggle":
                Toggle toggle = Component<Toggle>(w[1]);
                // Only the exact words on and off are accepted; anything else throws
                // FormatException.
                bool on = w[2] == "on" ? true : w[2] == "off" ? false : throw new FormatException();
                Deliver(() => toggle.isOn = on);
                break;
            case "click":
                // Every component on the named object that implements the handler interface
                // receives the event.
                Pointer<IPointerClickHandler>(w[1], (h, e) => h.OnPointerClick(e));
                break;
            case "enter":
                Pointer<IPointerEnterHandler>(w[1], (h, e) => h.OnPointerEnter(e));
                break;
            case "exit":
                Pointer<IPointerExitHandler>(w[1], (h, e) => h.OnPointerExit(e));
                break;
            case "drag":
                Drag(w[1], Number(w[2]), Number(w[3]));
                // Drag runs six frames of its own, so no frame follows it.
                frames = 0;
                break;
            case "mouse":
                // Only the position changes; without the word "click", no button is pressed.
                Input.mousePosition = new Vector3(Number(w[1]), Number(w[2]), 0);
                if (w.Length > 3 && w[3] == "click")
                {
                    Input.PressMouseButton(0);
                }
                break;
            case "head":
            case "gaze":
            case "presence":
            case "unplug":
            case "plug":
                SetUser(w);
                break;
            case "show":
                // One frame runs before printing, so the output shows the state after that frame,
                // and no frame follows.
                EngineLoop.Frame();
                frames = 0;
                Show();
                break;
            case "quit":
                quit = true;
                frames = 0;
                break;
            default:
                throw new FormatException();
        }
        // Stops early once Ended is true, whether from quit or from Application.Quit during a
        // frame.
        for (int i = 0; i < frames && !Ended; i++)
        {
            EngineLoop.Frame();
        }
    }

    static float Number(string s)
    {
        return float.Parse(s, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The named keys match in any case. Any single letter maps to the KeyCode of the same
    /// upper-case name, so "w" gives KeyCode.W. Digits, unlisted names and empty parts, as in
    /// "ctrl++w", throw FormatException.
    /// </summary>
    static KeyCode ParseKey(string name)
    {
        switch (name.ToLowerInvariant())
        {
            case "ctrl": return KeyCode.LeftControl;
            case "space": return KeyCode.Space;
            case "escape": return KeyCode.Escape;
            case "equals": return KeyCode.Equals;
            case "minus": return KeyCode.Minus;
        }
        if (name.Length == 1 && char.IsLetter(name[0]))
        {
            return (KeyCode)Enum.Parse(typeof(KeyCode), name.ToUpperInvariant());
        }
        throw new FormatException();
    }

    /// <summary>A shown object by name; a hidden or missing one stops the command.</summary>
    static GameObject Shown(string name)
    {
        // Hidden means inactive in the hierarchy, so a child of an inactive parent also counts as
        // not shown.
        GameObject go = EngineLoop.Find(name);
        if (go == null || !go.activeInHierarchy)
        {
            throw new ArgumentException("nothing shown is named " + name);
        }
        return go;
    }

    static T Component<T>(string name) where T : Component
    {
        // Only the named object itself is searched, not its children.
        T component = Shown(name).GetComponent<T>();
        if (component == null)
        {
            throw new ArgumentException(name + " is not a " + typeof(T).Name);
        }
        return component;
    }

    static PointerEventData PointerAt()
    {
        // A new event is made for each handler, carrying only the current mouse position.
        return new PointerEventData { position = Input.mousePosition };
    }

    static void Pointer<T>(string name, Action<T, PointerEventData> call) where T : class
    {
        // Each handler gets its own Deliver, so one handler that throws does not keep the event
        // from the others.
        T[] handlers = Shown(name).GetComponents<Component>().OfType<T>().ToArray();
        if (handlers.Length == 0)
        {
            throw new ArgumentException(name + " does not take that pointer event");
        }
        foreach (T handler in handlers)
        {
            Deliver(() => call(handler, PointerAt()));
        }
    }

    /// <summary>
    /// Input reaches the scripts as the engine's event system delivers it: an exception in a
    /// handler is logged and the frame goes on.
    /// </summary>
    static void Deliver(Action action)
    {
        try
        {
            action();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Press, then four steps of mouse movement, each with a frame (so the handlers see the new
    /// mouse) and a drag event.
    /// </summary>
    static void Drag(string name, float dx, float dy)
    {
        // Example: "drag handleX 40 0" presses, moves 10 pixels right four times, running each
        // step's frame before its OnDrag, and closes with one more frame, six frames in all.
        EngineLoop.Frame();
        // A missing object, or one with no IPointerDownHandler, throws here, before the mouse
        // moves.
        Pointer<IPointerDownHandler>(name, (h, e) => h.OnPointerDown(e));
        for (int i = 0; i < 4; i++)
        {
            // Each step is a quarter of the total, so after the loop the mouse has moved by dx and
            // dy overall.
            Input.mousePosition += new Vector3(dx / 4, dy / 4, 0);
            EngineLoop.Frame();
            Pointer<IDragHandler>(name, (h, e) => h.OnDrag(e));
        }
        EngineLoop.Frame();
    }

    /// <summary>The tracker the singleton uses, else the first one.</summary>
    static TrackerSpec Tracker()
    {
        // The singleton counts only while it is connected, and its tracker is matched by url. With
        // no singleton or no match, the first simulated tracker is used; the result is null when
        // the list is empty.
        var device = UnityEngine.Object.FindObjectOfType<StreamEngineDeviceSingleton>();
        List<TrackerSpec> trackers = Hardware.Current.trackers;
        TrackerSpec used = device != null && device.IsConnected ? trackers.FirstOrDefault(t => t.url == device.Url) : null;
        return used ?? trackers.FirstOrDefault();
    }

    static void SetUser(string[] w)
    {
        // Without a tracker, the command prints "no tracker" instead of failing, and Execute still
        // runs its frame.
        TrackerSpec tracker = Tracker();
        if (tracker == null)
        {
            Console.WriteLine("no tracker");
            return;
        }
        switch (w[0])
        {
            case "head":
                tracker.headPose.valid = true;
                // Position and rotation are stored as three-element arrays in the order given: X Y
                // Z, then RX RY RZ.
                tracker.headPose.position = new[] { Number(w[1]), Number(w[2]), Number(w[3]) };
                tracker.headPose.rotation = new[] { Number(w[4]), Number(w[5]), Number(w[6]) };
                break;
            case "gaze":
                // "gaze off" only marks the point invalid and leaves the last coordinates in
                // place; any other input must give x and y as numbers.
                tracker.gazePoint.valid = w[1] != "off";
                if (tracker.gazePoint.valid)
                {
                    tracker.gazePoint.x = Number(w[1]);
                    tracker.gazePoint.y = Number(w[2]);
                }
                break;
            case "presence":
                tracker.userPresent = w[1] == "present" ? true : w[1] == "away" ? false : throw new FormatException();
                break;
            default:
                // Only plug and unplug reach this branch from Execute, so plug sets plugged and
                // unplug clears it.
                tracker.plugged = w[0] == "plug";
                break;
        }
    }

    static string F(float v)
    {
        // Up to three decimals with trailing zeros dropped, always with a dot: 1.5 prints as 1.5
        // and 0.12345 as 0.123.
        return v.ToString("0.###", CultureInfo.InvariantCulture);
    }

    static string Corner(float[] mm)
    {
        // Joins every coordinate of a corner, so { 1, 2.5, 0 } prints as (1, 2.5, 0).
        return "(" + string.Join(", ", mm.Select(F)) + ")";
    }

    /// <summary>Prints the screen: scenes, canvases, shown UI values, GUI labels and the tracker.</summary>
    static void Show()
    {
        var s = new StringBuilder();
        s.AppendLine("scenes: " + string.Join(", ", EngineLoop.LoadedScenes));
        // Only objects active in the hierarchy are listed, in the order that AllGameObjects gives.
        List<GameObject> shown = EngineLoop.AllGameObjects.Where(g => g.activeInHierarchy).ToList();
        s.AppendLine("canvases: " + string.Join(", ", shown.Where(g => g.GetComponent<Canvas>() != null).Select(g => g.name)));
        foreach (GameObject g in shown)
        {
            Text text = g.GetComponent<Text>();
            InputField field = g.GetComponent<InputField>();
            Slider slider = g.GetComponent<Slider>();
            Toggle toggle = g.GetComponent<Toggle>();
            TextMeshProUGUI tmp = g.GetComponent<TextMeshProUGUI>();
            // Each object shows one value, taken from the first it has of Text, InputField,
            // Slider, Toggle and TextMeshProUGUI; an object with none is left out. A slider at
            // 12.5 prints "  sliderX = 12.5".
            string value = text != null ? text.text : field != null ? field.text : slider != null ? F(slider.value)
                : toggle != null ? (toggle.isOn ? "on" : "off") : tmp != null ? tmp.text : null;
            if (value != null)
            {
                s.AppendLine("  " + g.name + " = " + value);
            }
        }
        foreach (string label in EngineLoop.GuiLabels)
        {
            s.AppendLine("gui: " + label);
        }
        TrackerSpec t = Tracker();
        if (t == null)
        {
            s.AppendLine("tracker: none");
        }
        else
        {
            DisplayAreaSpec a = t.displayArea;
            // The suffixes appear only for the unplugged and away states, so a plugged tracker
            // with a present user shows just its url.
            s.AppendLine("tracker: " + t.url + (t.plugged ? "" : " (unplugged)") + (t.userPresent ? "" : " (user away)"));
            s.AppendLine("  display area mm: top left " + Corner(a.topLeft) + ", top right " + Corner(a.topRight) + ", bottom left " + Corner(a.bottomLeft));
            // Calibration prints "none" for an empty list and the point count otherwise.
            s.AppendLine("  display id: \"" + t.displayId + "\", enabled eye: " + t.enabledEye
                + ", calibration: " + (t.calibration.Count == 0 ? "none" : t.calibration.Count + " points"));
        }
        Console.Write(s.ToString());
    }
}

// Host commands: runs one typed command (click, drag, slide, type, wait, show, quit) against the live scene.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Commands
{
    /// <summary>
    /// One frame is 1/60 of a second, about 0.0167 s. Step advances the engine by exactly this
    /// much, and Frames converts seconds into a count of these frames.
    /// </summary>
    public const float Frame = 1 / 60f;

    /// <summary>
    /// Set only by the quit command. The host's read loops check it after each command to stop.
    /// </summary>
    public bool QuitRequested { get; private set; }

    // Runs one command line and returns what it prints ("" when there is nothing to say).
    public string Run(string line)
    {
        // Splitting on single spaces into at most three parts keeps everything after the object
        // name together, inner spaces included, so "type NameField hello world" gives the argument
        // "hello world". Empty entries are dropped, so extra spaces between the first words do not
        // count.
        var parts = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
        // A blank or all-space line prints nothing.
        if (parts.Length == 0) return "";
        try
        {
            switch (parts[0])
            {
                case "quit":
                    QuitRequested = true;
                    return "";
                case "show":
                    return Show();
                case "wait":
                    // The whole line is parsed again by IsWait, which needs exactly two
                    // whitespace-separated words, so "wait 1 2" and "wait abc" both get the usage
                    // text.
                    if (parts.Length < 2 || !IsWait(line, out float seconds)) return "usage: wait SECONDS";
                    // Zero or negative seconds give no frames, so nothing runs. For example, 0.5 s
                    // runs 30 frames, each through Step.
                    for (int i = Frames(seconds); i > 0; i--) Step();
                    return "";
            }
            // Every other command needs an object name, so any one-word line other than quit, show
            // or wait gets this usage text, whether or not the word is a known command.
            if (parts.Length < 2) return "usage: " + parts[0] + " NAME ...";
            // The name is looked up before the command word is checked, so an unknown command with
            // a missing object prints the lookup error rather than "unknown command".
            var go = Find(parts[1], out string error);
            if (go == null) return error;
            string arg = parts.Length > 2 ? parts[2] : "";
            switch (parts[0])
            {
                case "click": return Click(go, parts[1]);
                case "drag": return Drag(go, parts[1], arg);
                case "slide": return Slide(go, parts[1], arg);
                case "type": return Type(go, parts[1], arg);
            }
            return "unknown command: " + parts[0];
        }
        catch (Exception e)
        {
            // Any exception from a command becomes printed text, with its stack trace from
            // ToString, and Run still returns normally.
            return "error: " + e;
        }
    }

    /// <summary>
    /// Static, so a caller can recognise a wait line without running it. Null separators split on
    /// any whitespace, and the invariant culture makes "0.5" parse the same under any locale.
    /// </summary>
    public static bool IsWait(string line, out float seconds)
    {
        seconds = 0;
        var parts = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        return parts.Length == 2 && parts[0] == "wait" && float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds);
    }

    /// <summary>
    /// Rounds to the nearest whole frame: 1.01 s is 60.6 frames and gives 61, while 0.005 s is 0.3
    /// frames and gives 0.
    /// </summary>
    public static int Frames(float seconds) => Mathf.RoundToInt(seconds / Frame);

    // One frame; an exception escaping the engine is printed, and the run goes on.
    public static void Step()
    {
        try
        {
            Engine.Step(Frame);
        }
        catch (Exception e)
        {
            Console.Error.WriteLine(e);
        }
    }

    string Click(GameObject go, string name)
    {
        var button = go.GetComponent<Button>();
        if (button != null)
        {
            // A button or toggle that is not interactable is reported and left untouched.
            if (!button.interactable) return "not interactable: " + name;
            // Invoking onClick directly runs its listeners in the order they were added, with no
            // pointer event involved.
            button.onClick.Invoke();
            return "";
        }
        var toggle = go.GetComponent<Toggle>();
        if (toggle != null)
        {
            if (!toggle.interactable) return "not interactable: " + name;
            // A toggle in a group is always set on, as a tab would be. A toggle with no group
            // flips, so clicking a switch that is on turns it off.
            toggle.isOn = toggle.group != null || !toggle.isOn;
            return "";
        }
        // An object with neither a Button nor a Toggle falls back to every script on it that
        // implements IPointerClickHandler. Each one gets a fresh event.
        var handlers = Handlers<IPointerClickHandler>(go);
        if (handlers.Count == 0) return "not clickable: " + name;
        foreach (var h in handlers) h.OnPointerClick(new PointerEventData());
        return "";
    }

    // Drags from the object's position to world (x, y) half a cell per frame.
    string Drag(GameObject go, string name, string arg)
    {
        var xy = arg.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        // The argument must be exactly two numbers in invariant culture. A missing or malformed
        // argument prints the usage.
        if (xy.Length != 2 || !float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
            || !float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float y))
            return "usage: drag NAME X Y";
        var drags = Handlers<IDragHandler>(go);
        if (drags.Count == 0) return "not draggable: " + name;
        // The start is the object's world position. Converting it to Vector2 drops z.
        Vector2 from = go.transform.position;
        var to = new Vector2(x, y);
        var data = new PointerEventData() { position = ToScreen(from) };
        // Begin-drag and end-drag handlers are optional. Only an IDragHandler is required for the
        // drag to run.
        foreach (var h in Handlers<IBeginDragHandler>(go)) h.OnBeginDrag(data);
        // One step per half world unit, rounded up, with at least one. From (0, 0) to (1.2, 0) the
        // distance is 1.2, and 1.2 / 0.5 = 2.4 rounds up to 3 steps, at 1/3, 2/3 and all of the
        // way. A drag to the object's own position still makes one step.
        int steps = Mathf.Max(1, Mathf.CeilToInt(Vector2.Distance(from, to) / .5f));
        for (int i = 1; i <= steps; i++)
        {
            // Handlers receive positions in screen coordinates through the main camera. A frame
            // runs after each move, so the scene updates between moves.
            data.position = ToScreen(Vector2.Lerp(from, to, (float)i / steps));
            foreach (var h in drags) h.OnDrag(data);
            Step();
        }
        // End drag receives the same event data, left at the final point.
        foreach (var h in Handlers<IEndDragHandler>(go)) h.OnEndDrag(data);
        return "";
    }

    string Slide(GameObject go, string name, string arg)
    {
        var slider = go.GetComponent<Slider>();
        if (slider == null) return "not a slider: " + name;
        // The parsed value is assigned as given.
        if (!float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out float value)) return "usage: slide NAME VALUE";
        slider.value = value;
        return "";
    }

    string Type(GameObject go, string name, string text)
    {
        var field = go.GetComponent<InputField>();
        if (field == null) return "not a text field: " + name;
        // The whole text is assigned at once, not typed character by character.
        field.text = text;
        return "";
    }

    // Every active object in hierarchy order, indented, with what it shows.
    string Show()
    {
        // Repeated names are counted over the shown objects first, so Print knows which names need
        // a "#k" suffix.
        var counts = new Dictionary<string, int>();
        foreach (var go in Shown()) counts[go.name] = counts.TryGetValue(go.name, out int n) ? n + 1 : 1;
        var seen = new Dictionary<string, int>();
        var sb = new StringBuilder();
        // Works on a list snapshot of the roots. Inactive roots and everything under them are
        // skipped.
        foreach (var root in Engine.RootObjects.ToList())
            if (root.activeInHierarchy) Print(root.transform, 0, counts, seen, sb);
        // Only the trailing newline is removed. With no active object the result is "".
        return sb.ToString().TrimEnd('\n');
    }

    static void Print(Transform t, int depth, Dictionary<string, int> counts, Dictionary<string, int> seen, StringBuilder sb)
    {
        var go = t.gameObject;
        // Two spaces per level of depth.
        sb.Append(' ', 2 * depth).Append(go.name);
        // The lookup always finds the name, because Print descends only into objects active in the
        // hierarchy, the same set Shown counts.
        if (counts[go.name] > 1)
        {
            // Repeats are numbered from 1 in printing order, so the third "Border" printed is
            // "Border#3". Find walks the same depth-first order, so the suffix picks out the same
            // object there.
            seen[go.name] = seen.TryGetValue(go.name, out int k) ? k + 1 : 1;
            sb.Append('#').Append(seen[go.name]);
        }
        sb.Append(Describe(go)).Append('\n');
        for (int i = 0; i < t.childCount; i++)
            if (t.GetChild(i).gameObject.activeInHierarchy) Print(t.GetChild(i), depth + 1, counts, seen, sb);
    }

    static string Describe(GameObject go)
    {
        var sb = new StringBuilder();
        var text = go.GetComponent<Text>();
        // Newlines in UI text are escaped so each object stays on one output line.
        if (text != null) sb.Append(" \"").Append((text.text ?? "").Replace("\n", "\\n")).Append('"');
        var mesh = go.GetComponent<TextMesh>();
        if (mesh != null) sb.Append(" \"").Append(mesh.text).Append('"');
        var slider = go.GetComponent<Slider>();
        if (slider != null) sb.Append(" value=").Append(Num(slider.value));
        var toggle = go.GetComponent<Toggle>();
        if (toggle != null) sb.Append(toggle.isOn ? " on" : " off");
        var image = go.GetComponent<Image>();
        // Fill is printed only when it is below 1, so full images add nothing.
        if (image != null && image.fillAmount < 1) sb.Append(" fill=").Append(Num(image.fillAmount));
        var field = go.GetComponent<InputField>();
        if (field != null) sb.Append(" text=\"").Append(field.text).Append('"');
        var missile = go.GetComponent<Missile>();
        if (missile != null) sb.Append(' ').Append(missile.MissileType);
        var reflector = go.GetComponent<Reflector>();
        if (reflector != null) sb.Append(reflector.orientationNW ? " NW" : " NE");
        var ghost = go.GetComponent<GateGhost>();
        if (ghost != null) sb.Append(" gate at (").Append(Num(ghost.gatePosition.x)).Append(", ").Append(Num(ghost.gatePosition.y))
            .Append(") goes to (").Append(Num(ghost.targetPosition.x)).Append(", ").Append(Num(ghost.targetPosition.y)).Append(')')
            .Append(ghost.shouldTurn ? " and turns" : "");
        // Positions are printed only for missiles, gates and launch sites.
        if (missile != null || go.GetComponent<Gate>() != null || go.GetComponent<LaunchSite>() != null)
        {
            var p = go.transform.position;
            sb.Append(" at (").Append(Num(p.x)).Append(", ").Append(Num(p.y)).Append(')');
        }
        var selectable = go.GetComponent<Selectable>();
        if (selectable != null && !selectable.interactable) sb.Append(" interactable=false");
        return sb.ToString();
    }

    /// <summary>
    /// Prints at most two decimals, drops trailing zeros and uses "." as the separator: 2 gives
    /// "2", 1.5 gives "1.5", and 0.333 gives "0.33".
    /// </summary>
    static string Num(float f) => f.ToString("0.##", CultureInfo.InvariantCulture);

    // The shown object of that name ("Reflector" also finds "Reflector(Clone)"; "NAME#2" is the second).
    static GameObject Find(string name, out string error)
    {
        string baseName = name;
        int index = 1;
        int hash = name.LastIndexOf('#');
        // The suffix counts only when '#' is not the first character and a positive integer
        // follows it. "A#0" or "A#x" is looked up as that literal name.
        if (hash > 0 && int.TryParse(name.Substring(hash + 1), out int k) && k > 0)
        {
            baseName = name.Substring(0, hash);
            index = k;
        }
        // An object matches if its name equals the base name, or the base name with "(Clone)"
        // appended.
        var all = All().Where(g => g.name == baseName || g.name == baseName + "(Clone)").ToList();
        var shown = all.Where(g => g.activeInHierarchy).ToList();
        // "no object" means nothing matches, even among inactive objects. "not shown" means there
        // are fewer shown matches than the index, as with "Reflector#3" when two reflectors are
        // shown.
        error = all.Count == 0 ? "no object: " + name : shown.Count < index ? "not shown: " + name : null;
        return error == null ? shown[index - 1] : null;
    }

    /// <summary>
    /// Lazily walks each root's tree depth-first, parent before children, over a snapshot of the
    /// roots.
    /// </summary>
    static IEnumerable<GameObject> All() => Engine.RootObjects.ToList().SelectMany(r => Tree(r.transform));

    static IEnumerable<GameObject> Shown() => All().Where(g => g.activeInHierarchy);

    static IEnumerable<GameObject> Tree(Transform t)
    {
        yield return t.gameObject;
        for (int i = 0; i < t.childCount; i++)
            foreach (var g in Tree(t.GetChild(i))) yield return g;
    }

    /// <summary>
    /// Interfaces are found by filtering all MonoBehaviours on the object, so several handlers may
    /// come back, and the callers call every one.
    /// </summary>
    static List<T> Handlers<T>(GameObject go) where T : class =>
        go.GetComponents<MonoBehaviour>().OfType<T>().ToList();

    /// <summary>
    /// Camera.main finds the camera tagged MainCamera. The z of the screen point is dropped by the
    /// conversion to Vector2.
    /// </summary>
    static Vector2 ToScreen(Vector2 world) => Camera.main.WorldToScreenPoint(world);
}

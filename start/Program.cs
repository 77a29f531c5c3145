// The start: does the engine's part and no more. It points the engine stand-in at the data files, fills each scene
// with that scene's own classes when the game loads it, runs the player loop and reads the player's typed lines:
// "click PATH" (the Button, Toggle or other pointer-click handler of that object, else the mouse over that world object pressed and released, which
// the game handles in the next frame), "drag FROM TO" (a pointer drag from one object to the other: on UI objects
// their drag handlers, on world objects the mouse pressed over FROM, moved over frames and released over TO, which
// the game handles in the next frame), "key NAME" (that key down in the next frame), "set PATH VALUE" (a Slider's,
// Scrollbar's, Dropdown's, InputField's or Toggle's value, or the text typed into the GUI field drawn after the GUI label
// PATH in the next frame), "gui LABEL" (the GUI button of that label pressed in the next frame), "look" (the active texts
// and the GUI buttons, labels and fields drawn in the last frame),
// "where PATH" (that object's world position), "run N" (N frames), "quit".
// A path names an active object by the names on its way down ("Parent/Child"); a step "name#N" is the Nth active
// object of that name among its siblings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

static class Program
{
    static readonly Assembly game = Assembly.Load("Game");

    static int Main()
    {
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_RESOURCES_DIR")))
            Environment.SetEnvironmentVariable("GAME_RESOURCES_DIR", FindResources());

        SceneManager.ScenesInBuild = new[] { "Start", "MainMenu", "WorldMap", "MainActionScene" };
        SceneManager.SceneLoader = FillScene;
        SceneManager.LoadScene(0);

        string line;
        while (!EngineLoop.QuitRequested && (line = Console.ReadLine()) != null)
        {
            string[] words = line.Trim().Split(new[] { ' ' }, 2);
            string arg = words.Length > 1 ? words[1].Trim() : "";
            switch (words[0])
            {
                case "": break;
                case "rclick": RightClick(arg); break;
                case "run": EngineLoop.RunFrames(arg == "" ? 1 : int.Parse(arg)); break;
                case "click": Click(arg); break;
                case "key": Key(arg); break;
                case "set": Set(arg); break;
                case "gui": Gui(arg); break;
                case "drag": Drag(arg); break;
                case "look": Look(); break;
                case "where": GameObject at = Find(arg); Console.WriteLine("> " + arg + (at == null ? ": nothing" : " at " + at.transform.position)); break;
                case "quit": Application.Quit(); break;
                default: Console.WriteLine("> unknown command: " + line); break;
            }
            PrintGameLog();
        }
        return 0;
    }

    // src/Resources of the checkout the program runs from.
    static string FindResources()
    {
        for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
        {
            string path = Path.Combine(dir.FullName, "src", "Resources");
            if (Directory.Exists(path)) return path;
        }
        return Path.Combine(AppContext.BaseDirectory, "Resources");
    }

    // The game writes its own log (its Debug class) to files under persistentDataPath/logs: what is new is printed.
    static readonly Dictionary<string, long> logRead = new Dictionary<string, long>();

    static void PrintGameLog()
    {
        string dir = Path.Combine(Application.persistentDataPath, "logs");
        if (!Directory.Exists(dir)) return;
        foreach (string file in Directory.GetFiles(dir, "*.log").OrderBy(f => f, StringComparer.Ordinal))
        {
            long from;
            logRead.TryGetValue(file, out from);
            using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                if (stream.Length <= from) continue;
                stream.Seek(from, SeekOrigin.Begin);
                string text = new StreamReader(stream).ReadToEnd();
                logRead[file] = stream.Length;
                foreach (string entry in text.Split(new[] { "\n\r" }, StringSplitOptions.RemoveEmptyEntries))
                    Console.WriteLine("log: " + entry.Split(new[] { "    at " }, 2, StringSplitOptions.None)[0].TrimEnd());
            }
        }
    }

    // ---- scenes: each scene's own classes ----

    static void FillScene(string name, int buildIndex)
    {
        Console.WriteLine("> scene " + name);
        switch (name)
        {
            case "Start": Build(new[] { "SteamManager", "TestSALHolder" }); break;
            // The menu calls its change log as it wakes: the scene data's, with its entries, is made first and is the menu's.
            case "MainMenu": Build(new[] { "Main Camera:Camera", "GameRoot:GameHolder,BaseInputManager,ScreenRaycaster", "Preloader", "OptionsLoader", "MainMenuScene" },
                default(Vector3), 0, Object.Instantiate(Resources.Load<GameObject>("Scenes/MainMenu"))); break;
            case "WorldMap":
                Build(new[] { "Main Camera:Camera,WorldMapCamera", "mapArrowMarker:SimpleTweener", "TrainMarker:Transform", "WorldMapScene" });
                // The map camera looks straight down on the map from above.
                Transform camera = GameObject.Find("Main Camera").transform;
                camera.position = new Vector3(0, 10, 0);
                camera.rotation = Quaternion.Euler(90, 0, 0);
                break;
            case "MainActionScene": Build(new[] { "Preloader" }); break;
            // The station camera looks down on the platform and the train from above and in front; its controller keeps
            // where it wakes as its view point, and the drags project the mouse onto the ground from it.
            default: Build(new[] { "Main Camera:Camera,StationCameraController", "Preloader", "StationSceneController" }, new Vector3(5, 25, -10), 60); break;
        }
        // Each scene has its event system, which the UI's pointer checks ask.
        if (name != "Start") Build(new[] { "EventSystem:EventSystems.EventSystem" });
        // The objects the scene holds with their set fields (a town's buildings) are in the data file Scenes/<name>, if any.
        GameObject content = Resources.Load<GameObject>("Scenes/" + name);
        if (content != null && name != "MainMenu") Object.Instantiate(content).name = content.name;
    }

    // "Object:Class,Class" or "Class" (an object named after its class; a class of the game, of an assembly it uses, or of
    // UnityEngine). The objects wake in the order given, once all
    // their references are filled, as a loaded scene does. A camera is the scene's main camera, at the place and pitch given.
    static void Build(string[] entries, Vector3 cameraAt = default(Vector3), float cameraPitch = 0, GameObject held = null)
    {
        List<GameObject> objects = new List<GameObject>();
        // The scene data objects made before them, if any, are among those the references are filled from.
        List<Component> components = held == null ? new List<Component>() : held.GetComponentsInChildren<Component>().ToList();
        foreach (string entry in entries)
        {
            string[] parts = entry.Split(':');
            GameObject go = new GameObject(parts[0]);
            go.SetActive(false);
            foreach (string name in parts[parts.Length - 1].Split(','))
                components.Add(go.AddComponent(game.GetType(name) ?? game.GetReferencedAssemblies().Select(a => Assembly.Load(a).GetType(name)).FirstOrDefault(t => t != null)
                    ?? typeof(Object).Assembly.GetType("UnityEngine." + name, true)));
            if (go.GetComponent<Camera>() != null)
            {
                go.tag = "MainCamera";
                go.transform.position = cameraAt;
                go.transform.rotation = Quaternion.Euler(cameraPitch, 0, 0);
            }
            objects.Add(go);
        }
        foreach (Component c in components) Fill(c, components, 0);
        foreach (GameObject go in objects) go.SetActive(true);
    }

    // What loading the scene leaves in the serialized fields that hold nothing: "" for text, empty lists, new
    // [Serializable] values, and for a reference to an object of the scene, that object or a blank one of the type.
    static void Fill(object target, List<Component> scene, int depth)
    {
        for (Type t = target.GetType(); t != null && t.Assembly == game; t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (f.IsInitOnly || f.IsNotSerialized || (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true))) continue;
                if (f.GetValue(target) != null && !(f.GetValue(target) is Object && !(Object)f.GetValue(target))) continue;
                object value = Empty(f.FieldType, scene, depth, f.Name);
                if (value != null) f.SetValue(target, value);
            }
    }

    static object Empty(Type type, List<Component> scene, int depth, string name)
    {
        if (type == typeof(string)) return "";
        if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
        if (type == typeof(AnimationCurve)) return new AnimationCurve();
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
        if (type == typeof(GameObject))
        {
            Component named = scene.FirstOrDefault(c => c.gameObject.name == name);
            return named != null ? named.gameObject : Blank(name, null, scene, depth);
        }
        if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
        {
            // Every object has a Transform: a Transform field takes the scene object of its name only.
            Component own = scene.FirstOrDefault(c => type.IsInstanceOfType(c) && (type != typeof(Transform) || c.gameObject.name == name));
            return own != null ? own : Blank(name, type, scene, depth).GetComponent(type);
        }
        if (type.IsClass && type.Assembly == game && type.IsSerializable && !typeof(Object).IsAssignableFrom(type)
            && type.GetConstructor(Type.EmptyTypes) != null && depth < 3)
        {
            object value = Activator.CreateInstance(type);
            Fill(value, scene, depth + 1);
            return value;
        }
        return null;
    }

    // A blank object holding the component, in a frame of its own (as a scene object has a parent), inactive while
    // its own references are filled.
    static GameObject Blank(string name, Type type, List<Component> scene, int depth)
    {
        GameObject frame = new GameObject(name + " frame");
        GameObject go = new GameObject(name);
        bool ui = type != null && type.Namespace != "UnityEngine";
        if (ui)
        {
            frame.AddComponent<RectTransform>();
            go.AddComponent<RectTransform>();
        }
        go.transform.SetParent(frame.transform, false);
        if (type == null) return go;
        go.SetActive(false);
        Component c = go.AddComponent(type);
        if (type.Assembly == game && depth < 2) Fill(c, scene, depth + 1);
        go.SetActive(true);
        return go;
    }

    // ---- input ----

    // The active object at the path, a step "name#N" being the Nth active one of that name among its siblings.
    static GameObject Find(string path)
    {
        string[] steps = path.Trim('/').Split('/');
        foreach (Transform t in Object.FindObjectsOfType<Transform>())
        {
            Transform at = t;
            for (int i = steps.Length - 1; i >= 0 && at != null; i--, at = at.parent)
            {
                int hash = steps[i].LastIndexOf('#'), n = 0;
                bool nth = hash > 0 && int.TryParse(steps[i].Substring(hash + 1), out n);
                if (nth ? at.name != steps[i].Substring(0, hash) || Nth(at) != n : at.name != steps[i])
                    break;
                if (i == 0 && (!path.StartsWith("/") || at.parent == null)) return t.gameObject;
            }
        }
        return null;
    }

    // 1 for the first active object of its name among its siblings, 2 for the second...
    static int Nth(Transform t)
    {
        IEnumerable<Transform> siblings = t.parent == null ? Object.FindObjectsOfType<Transform>().Where(s => s.parent == null)
            : Enumerable.Range(0, t.parent.childCount).Select(t.parent.GetChild).Where(s => s.gameObject.activeInHierarchy);
        return 1 + siblings.TakeWhile(s => s != t).Count(s => s.name == t.name);
    }

    static void Key(string name)
    {
        KeyCode key;
        if (!Enum.TryParse(name, out key))
        {
            Console.WriteLine("> no key " + name);
            return;
        }
        Console.WriteLine("> key " + key);
        Input.TapKey(key);
    }

    // "set PATH VALUE": the path is the longest start of the line that names an object; the rest is the value.
    static void Set(string arg)
    {
        for (int at = arg.LastIndexOf(' '); at > 0; at = arg.LastIndexOf(' ', at - 1))
        {
            GameObject go = Find(arg.Substring(0, at));
            string value = arg.Substring(at + 1);
            if (go == null && GUI.LabelsDrawn.Contains(arg.Substring(0, at)))
            {
                Console.WriteLine("> set " + arg);
                GUI.TypeInto(arg.Substring(0, at), value);
                return;
            }
            if (go == null) continue;
            float number;
            bool isNumber = float.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out number);
            Slider slider = go.GetComponent<Slider>();
            Scrollbar scrollbar = go.GetComponent<Scrollbar>();
            Dropdown dropdown = go.GetComponent<Dropdown>();
            Toggle toggle = go.GetComponent<Toggle>();
            InputField field = go.GetComponent<InputField>();
            Action apply = slider != null && isNumber ? () => slider.value = number
                : scrollbar != null && isNumber ? () => scrollbar.value = number
                : dropdown != null && isNumber ? () => dropdown.value = (int)number
                : toggle != null && (value == "true" || value == "false") ? () => toggle.isOn = value == "true"
                : field != null ? () => { field.text = value; field.onEndEdit.Invoke(field.text); }
                : (Action)null;
            if (apply == null)
            {
                Console.WriteLine("> no Slider, Scrollbar, Dropdown, Toggle or InputField for " + value + " at " + arg.Substring(0, at));
                return;
            }
            Console.WriteLine("> set " + arg);
            // The event system logs what a handler throws.
            try { apply(); }
            catch (Exception e) { UnityEngine.Debug.LogException(e); }
            return;
        }
        Console.WriteLine("> no object at " + arg);
    }

    // "drag FROM TO": FROM is the longest start of the line that names an object, TO the rest.
    static void Drag(string arg)
    {
        for (int at = arg.LastIndexOf(' '); at > 0; at = arg.LastIndexOf(' ', at - 1))
        {
            GameObject from = Find(arg.Substring(0, at)), to = Find(arg.Substring(at + 1));
            if (from == null || to == null) continue;
            // A UI object's drag goes to the nearest handler of each kind on it or above it, as the event system sends it.
            IBeginDragHandler begin = from.GetComponentInParent<IBeginDragHandler>();
            IDragHandler handler = from.GetComponentInParent<IDragHandler>();
            IEndDragHandler end = from.GetComponentInParent<IEndDragHandler>();
            Collider world = handler == null ? from.GetComponentInChildren<Collider>() : null;
            if (handler == null && (world == null || Camera.main == null))
            {
                Console.WriteLine("> no drag handler or collider at " + arg.Substring(0, at));
                return;
            }
            Console.WriteLine("> drag " + arg);
            Vector2 start = handler != null ? ScreenPoint(from) : (Vector2)Camera.main.WorldToScreenPoint(world.bounds.center);
            Vector2 stop = ScreenPoint(to);
            if (handler == null)
            {
                // The mouse goes down over FROM, moves a few pixels (the drag starts there, still over FROM), then to TO
                // over ten frames and is released there.
                Input.mousePosition = start;
                Input.SetMouseButton(0, true);
                for (int i = 0; i <= 10; i++)
                {
                    EngineLoop.RunFrame();
                    Input.mousePosition = i == 0 ? start + (stop - start).normalized * 4 : Vector2.Lerp(start, stop, i / 10f);
                }
                Input.SetMouseButton(0, false);
                return;
            }
            // The event system logs what a handler throws.
            try
            {
                if (begin != null) begin.OnBeginDrag(new PointerEventData(EventSystem.current) { position = start });
                handler.OnDrag(new PointerEventData(EventSystem.current) { position = stop, delta = stop - start });
                if (end != null) end.OnEndDrag(new PointerEventData(EventSystem.current) { position = stop });
            }
            catch (Exception e) { UnityEngine.Debug.LogException(e); }
            return;
        }
        Console.WriteLine("> no objects at " + arg);
    }

    // The screen point of an object: a UI object's centre, or a world object's (its collider's) through the camera.
    static Vector2 ScreenPoint(GameObject go)
    {
        RectTransform rect = go.transform as RectTransform;
        if (rect != null)
        {
            Vector3[] corners = new Vector3[4];
            rect.GetWorldCorners(corners);
            return RectTransformUtility.WorldToScreenPoint(null, (corners[0] + corners[2]) / 2);
        }
        Collider collider = go.GetComponentInChildren<Collider>();
        return Camera.main.WorldToScreenPoint(collider != null ? collider.bounds.center : go.transform.position);
    }

    static void Gui(string label)
    {
        if (!GUI.ButtonsDrawn.Contains(label))
        {
            Console.WriteLine("> no GUI button " + label + " drawn in the last frame");
            return;
        }
        Console.WriteLine("> gui " + label);
        GUI.PressButton(label);
    }

    static void Click(string path)
    {
        GameObject go = Find(path);
        IPointerClickHandler target = go == null ? null : (IPointerClickHandler)go.GetComponent<Button>() ?? go.GetComponent<Toggle>() ?? go.GetComponent<IPointerClickHandler>();
        Collider world = go == null || target != null ? null : go.GetComponentInChildren<Collider>();
        if (world != null && Camera.main != null)
        {
            Console.WriteLine("> click " + path);
            PressOver(world, 0);
            return;
        }
        if (target == null)
        {
            Console.WriteLine("> no active Button or Toggle at " + path);
            return;
        }
        Console.WriteLine("> click " + path);
        // The event system logs what a handler throws, as it does for the other engine messages.
        try { target.OnPointerClick(new PointerEventData(EventSystem.current)); }
        catch (Exception e) { UnityEngine.Debug.LogException(e); }
    }

    // The right mouse button pressed and released over that world object's collider (a station cell: move the selected
    // person there), handled in the next frame.
    static void RightClick(string path)
    {
        GameObject go = Find(path);
        Collider world = go == null ? null : go.GetComponentInChildren<Collider>();
        Console.WriteLine(world == null || Camera.main == null ? "> no collider at " + path : "> rclick " + path);
        if (world != null && Camera.main != null) PressOver(world, 1);
    }

    // The mouse button pressed and released over the collider's centre, which the game handles in the next frame.
    static void PressOver(Collider world, int button)
    {
        Input.mousePosition = Camera.main.WorldToScreenPoint(world.bounds.center);
        Input.SetMouseButton(button, true);
        Input.SetMouseButton(button, false);
    }

    static void Look()
    {
        foreach (Text text in Object.FindObjectsOfType<Text>())
            Console.WriteLine("> " + PathOf(text.transform) + ": " + text.text);
        foreach (string label in GUI.ButtonsDrawn)
            Console.WriteLine("> gui button: " + label);
        foreach (string label in GUI.LabelsDrawn)
            Console.WriteLine("> gui label: " + label);
    }

    static string PathOf(Transform t)
    {
        int n = Nth(t);
        string step = n > 1 ? t.name + "#" + n : t.name;
        return t.parent == null ? step : PathOf(t.parent) + "/" + step;
    }
}

// Does the part of the Unity scene and the player: creates the scene's objects and components,
// sets their serialized fields, wakes and starts them, hands each command to the handler that the
// scene's controls would call, runs frames until the work started is done, and reports each Text
// whose text changed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public sealed class Scene : IDisposable
{
    /// <summary>
    /// Frames that a search in manual speed may wait for NextStepRequest before the command ends;
    /// more than the 0.2 seconds between its checks.
    /// </summary>
    private const int ManualWaitFrames = 15;
    private const long MaxFrames = 1000000;

    private readonly List<GameObject> roots = new List<GameObject>();
    private readonly Dictionary<Text, string> shownTexts = new Dictionary<Text, string>();
    private readonly FieldInfo isStartedPathFinding = typeof(GridWorldManager).GetField("isStartedPathFinding", BindingFlags.Instance | BindingFlags.NonPublic);

    public Scene()
    {
        GameObject console = Root("console");
        Set(console.AddComponent<ConsoleScript>(), "text", console.AddComponent<Text>());

        GameObject waitingPanel = Root("waitingPanel");
        Set(waitingPanel.AddComponent<WaitingPanelScriptP2D>(), "messageText", Child(waitingPanel, "waitingMessage").AddComponent<Text>(),
            "icons", Enum.GetNames(typeof(WaitingIcon)).Select(icon => Placeholder(waitingPanel, icon)).ToArray());

        GameObject managerObject = Root("GridWorldManager");
        Manager = managerObject.AddComponent<GridWorldManager>();
        GameObject tabs = Root("tabs");
        GameObject mapImagePanel = Root("mapImagePanel");
        MapImage = mapImagePanel.AddComponent<RawImage>();
        LineRenderer = Root("lineRenderer").AddComponent<UILineRenderer>();
        var savedMapDropDown = Root("savedMapDropDown").AddComponent<Dropdown>();
        MapOptions = savedMapDropDown.options;
        Button stepSearchButton = Button(Root("stepSearchButton"), "Step");
        stepSearchButton.gameObject.SetActive(false);
        string[] tabNames = { "Search", "Benchmark", "Guards" };

        Set(Manager,
            "tabButtons", tabNames.Select(name => Button(Child(tabs, name + "Tab"), name)).ToArray(),
            "tabPanels", tabNames.Select(name => Child(tabs, name + "Panel")).ToArray(),
            "startSearchButton", Button(Root("startSearchButton"), "Start"),
            "stepSearchButton", stepSearchButton,
            "speedText", Label("speedText"),
            "nodePosText", Label("nodePosText"),
            "nodeGScoreText", Label("nodeGScoreText"),
            "nodeFscoreText", Label("nodeFscoreText"),
            "wText", Label("wText"),
            "dataPath", Label("dataPath"),
            "savedMapDropDown", savedMapDropDown,
            "mapImage", MapImage,
            "myLayout", managerObject.AddComponent<GridLayoutGroup>(),
            "lineRenderer", LineRenderer,
            "cellInstance", CellPrefab(),
            "soldierPanel", Root("soldierPanel"),
            "mapImagePanel", mapImagePanel,
            "weightlessDatasetAddress", Root("weightlessDatasetAddress").AddComponent<InputField>(),
            "guardDatasetAddress", Label("guardDatasetAddress"));

        EngineLoop.RunFrame();
        RunFrames();
    }

    public GridWorldManager Manager { get; }

    public RawImage MapImage { get; }

    public UILineRenderer LineRenderer { get; }

    /// <summary>
    /// The map files that the map dropdown offers, in the order of its indexes.
    /// </summary>
    public List<string> MapOptions { get; }

    /// <summary>
    /// Runs one command of the player, then the frames it started, and returns what changed on
    /// screen as lines "[Name] text".
    /// </summary>
    public List<string> Execute(string command)
    {
        string[] words = command.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length > 0)
        {
            try
            {
                Dispatch(command, words);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
            RunFrames();
        }
        return ChangedTexts();
    }

    /// <summary>
    /// Each Text of the scene whose text differs from what was last reported, in scene order.
    /// </summary>
    public List<string> ChangedTexts()
    {
        var changes = new List<string>();
        foreach (GameObject root in roots)
        {
            foreach (Text text in root.transform.GetComponentsInChildren<Text>())
            {
                shownTexts.TryGetValue(text, out string shown);
                if ((shown ?? "") != text.text)
                {
                    shownTexts[text] = text.text;
                    changes.Add("[" + NameOf(text) + "] " + text.text.TrimEnd('\n'));
                }
            }
        }
        return changes;
    }

    /// <summary>
    /// Ends the program: its routines stop and the manager leaves PathUtil's events.
    /// </summary>
    public void Dispose()
    {
        EngineLoop.Reset();
        Input.SetMouseButton(0, false);
        PathUtil.OnSearchDoneEvent -= Manager.OnSearchDone;
        PathUtil.OnStepDoneEvent -= (OnStepDone)Delegate.CreateDelegate(typeof(OnStepDone), Manager, "Instance_OnStepDoneEvent");
    }

    private void Dispatch(string command, string[] words)
    {
        switch (words[0])
        {
            case "click":
                Cell(words).OnClick();
                return;
            case "down":
                Input.SetMouseButton(0, true);
                Cell(words).OnPointerDown(new PointerEventData());
                return;
            case "up":
                Input.SetMouseButton(0, false);
                Cell(words).OnPointerUp(new PointerEventData());
                return;
            case "enter":
                GridCellScript cell = Cell(words);
                cell.OnPointerEnter();
                cell.OnPointerEnter(new PointerEventData());
                return;
            case "type":
                // type Name text: the text is the rest of the line, spaces included.
                string[] parts = command.Trim().Split((char[])null, 3, StringSplitOptions.RemoveEmptyEntries);
                InputField field = roots.SelectMany(root => root.transform.GetComponentsInChildren<InputField>()).FirstOrDefault(input => parts.Length > 1 && input.gameObject.name == parts[1])
                    ?? throw new ArgumentException("type takes the name of an input field");
                field.text = parts.Length > 2 ? parts[2] : "";
                return;
        }

        MethodInfo handler = typeof(GridWorldManager).GetMethods(BindingFlags.Instance | BindingFlags.Public)
            .FirstOrDefault(method => method.Name == words[0] && method.GetParameters().Length == words.Length - 1)
            ?? throw new ArgumentException("No handler " + words[0] + " with " + (words.Length - 1) + " arguments");
        object[] arguments = handler.GetParameters()
            .Select((parameter, i) => Convert.ChangeType(words[i + 1], parameter.ParameterType, CultureInfo.InvariantCulture))
            .ToArray();
        handler.Invoke(Manager, arguments);
    }

    /// <summary>
    /// Frames run until no routine is left, or until a search in manual speed has waited for
    /// NextStepRequest for ManualWaitFrames frames.
    /// </summary>
    private void RunFrames()
    {
        int waitingFrames = 0;
        for (long frame = 0; EngineLoop.routineCount > 0; frame++)
        {
            if (frame == MaxFrames)
            {
                Debug.LogError("Stopped after " + MaxFrames + " frames");
                return;
            }
            EngineLoop.RunFrame();
            bool waitsForStep = PathUtil.StepDelay == -1 && !PathUtil.Go2NextStep && (bool)isStartedPathFinding.GetValue(Manager);
            waitingFrames = waitsForStep ? waitingFrames + 1 : 0;
            if (waitingFrames == ManualWaitFrames)
            {
                return;
            }
        }
    }

    private GridCellScript Cell(string[] words)
    {
        if (words.Length != 3)
        {
            throw new ArgumentException(words[0] + " takes X and Y");
        }
        (short, short) position = (short.Parse(words[1], CultureInfo.InvariantCulture), short.Parse(words[2], CultureInfo.InvariantCulture));
        return Manager.transform.GetComponentsInChildren<GridCellScript>().FirstOrDefault(cell => cell.position == position)
            ?? throw new ArgumentException("No cell at " + words[1] + "," + words[2] + " (worlds larger than 32 have no cells)");
    }

    /// <summary>
    /// The cell prefab: its image, a hidden soldier image and a hidden text. It is an asset, not a
    /// part of the scene.
    /// </summary>
    private static GameObject CellPrefab()
    {
        var cell = new GameObject("Cell");
        GameObject soldier = Child(cell, "soldier");
        GameObject text = Child(cell, "text");
        Set(cell.AddComponent<GridCellScript>(),
            "myImage", cell.AddComponent<Image>(),
            "soldierImage", soldier.AddComponent<Image>(),
            "myText", text.AddComponent<Text>());
        soldier.SetActive(false);
        text.SetActive(false);
        return cell;
    }

    private static string NameOf(Text text)
    {
        GridCellScript cell = text.transform.parent?.GetComponent<GridCellScript>();
        return cell != null ? "Cell " + cell.position.Item1 + "," + cell.position.Item2 : text.gameObject.name;
    }

    /// <summary>
    /// Sets serialized fields by name, as Unity does when it loads the scene.
    /// </summary>
    private static void Set(object component, params object[] namesAndValues)
    {
        for (int i = 0; i < namesAndValues.Length; i += 2)
        {
            FieldInfo field = component.GetType().GetField((string)namesAndValues[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            field.SetValue(component, namesAndValues[i + 1]);
        }
    }

    private GameObject Root(string name)
    {
        var root = new GameObject(name);
        roots.Add(root);
        return root;
    }

    private Text Label(string name)
    {
        return Root(name).AddComponent<Text>();
    }

    private static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child;
    }

    /// <summary>
    /// A blank image where the scene has art.
    /// </summary>
    private static GameObject Placeholder(GameObject parent, string name)
    {
        GameObject placeholder = Child(parent, name);
        placeholder.AddComponent<Image>();
        return placeholder;
    }

    /// <summary>
    /// A button on the object, shown by its image, with its label in a child Text.
    /// </summary>
    private static Button Button(GameObject buttonObject, string label)
    {
        Button button = buttonObject.AddComponent<Button>();
        button.image = buttonObject.AddComponent<Image>();
        Child(buttonObject, buttonObject.name + "Text").AddComponent<Text>().text = label;
        return button;
    }
}

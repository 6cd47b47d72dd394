/*
 * Runs an interactive grid pathfinding workbench and the batch jobs around it. A square world is
 * built at random or read from a text map into gridMap. Worlds up to 32 cells a side are also
 * shown as clickable cell objects in gridArray; larger worlds are painted into a 2048-pixel
 * texture. FindPath resets the shared static counters in PathUtil and starts the chosen search.
 * PathUtil's step and done events call back here to colour cells, print statistics and draw the
 * path line, while benchmark and dataset modes silence those callbacks and poll a flag instead.
 * Any change to the grid must clear the preprocess flags so that the jump-table searches rebuild
 * their tables on the next search.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using System.IO;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

/// <summary>
/// All state lives in fields shared by the UI callbacks and by several coroutines started with
/// StartCoroutine, so a coroutine that is still running sees any change another call makes to these
/// fields.
/// </summary>
public class GridWorldManager : Singleton<GridWorldManager>
{
    private Color AStarPathColor = new Color(.2f, .7f, .5f);

    #region Colors
    /// <summary>
    /// The normal and stop colours mark the two states StartFindPath toggles the start button
    /// between; the tab colours mark the selected and unselected tab buttons in ChangeTab and
    /// CloseAllTabs.
    /// </summary>
    private static Color normalButtonColor = new Color(.3f, .67f, .6f);
    private static Color StopButtonColor = new Color(.84f, .34f, .25f);
    private static Color unSelectedTabColor = new Color(.24f, .64f, .63f);
    private static Color selectedTabColor = new Color(.34f, .75f, .73f);

    /// <summary>
    /// Reds run from pure red (red9) to the palest shade (red1). GetRed and UpdateMapWeight4Soldier
    /// give weight 2 red1, each further doubling one shade deeper up to 256 with red8, and any
    /// other weight above 1 red9.
    /// </summary>
    private static Color red9 = new Color(1f, 0f, 0f);
    private static Color red8 = new Color(1f, .1f, .1f);
    private static Color red7 = new Color(1f, .2f, .2f);
    private static Color red6 = new Color(1f, .3f, .3f);
    private static Color red5 = new Color(1f, .4f, .4f);
    private static Color red4 = new Color(1f, .5f, .5f);
    private static Color red3 = new Color(1f, .6f, .6f);
    private static Color red2 = new Color(1f, .7f, .7f);
    private static Color red1 = new Color(1f, .8f, .8f);

    private static Color green8 = new Color(0f, 1f, 0f);
    private static Color green7 = new Color(.1f, 1f, .1f);
    private static Color green6 = new Color(.2f, 1f, .2f);
    private static Color green5 = new Color(.3f, 1f, .3f);
    private static Color green4 = new Color(.4f, 1f, .4f);
    private static Color green3 = new Color(.5f, 1f, .5f);
    private static Color green2 = new Color(.6f, 1f, .6f);
    private static Color green1 = new Color(.7f, 1f, .7f);
    #endregion

    #region Search Algorithm Variables

    /// <summary>
    /// Worlds up to this size get one clickable cell object each in gridArray; larger worlds leave
    /// gridArray entries null and are drawn only into mapTexture.
    /// </summary>
    private const int MaxSupportedVisualSize = 32; // Max world size supported to show visualy (to prevent crashing)
    /// <summary>
    /// Set from a dropdown index by ChangeMethod and read by FindPath, CheckPreprocess,
    /// OnSearchDone and ShowPreprocessedJumpPoint.
    /// </summary>
    private SearchMethod searchMethod = SearchMethod.WAStar;
    #endregion

    /// <summary>
    /// Filled by ReadMapsFileNames in the same order as the options it adds to the dropdown, so
    /// benchmarkMapIndex can index it directly.
    /// </summary>
    private List<string> mapNames;
    #region View Variables
    /// <summary>
    /// Buttons and panels are paired by index, so ChangeTab needs both arrays to have an entry at
    /// the tab index.
    /// </summary>
    [SerializeField] private Button[] tabButtons;
    [SerializeField] private GameObject[] tabPanels;
    [SerializeField] private Button startSearchButton;
    [SerializeField] private Button stepSearchButton;
    [SerializeField] private Text speedText;
    [SerializeField] private Text nodePosText;
    [SerializeField] private Text nodeGScoreText;
    [SerializeField] private Text nodeFscoreText;
    [SerializeField] private Text wText;
    [SerializeField] private Text dataPath;
    [SerializeField] private Dropdown savedMapDropDown;
    [SerializeField] private RawImage mapImage;
    /// <summary>
    /// mapTexture is the image shown in mapImage; sobelTexture holds the edge image and is only
    /// written out as a PNG.
    /// </summary>
    private Texture2D mapTexture;
    private Texture2D sobelTexture;
    #endregion

    #region Prefab Variables
    /// <summary>
    /// ResetWorldSize sets its cell size so the visible grid spans 1280 units.
    /// </summary>
    [SerializeField] private GridLayoutGroup myLayout;
    [SerializeField] private UILineRenderer lineRenderer;
    [SerializeField] private GameObject cellInstance;
    [SerializeField] private GameObject soldierPanel;
    [SerializeField] private GameObject mapImagePanel;
    #endregion

    #region Map Variables
    /// <summary>
    /// Always square. ResetWorldSize picks it from a preset, while the map readers set it to the
    /// larger of the file's width and height, cast to short.
    /// </summary>
    private short worldSize; // world size (width and height)
    /// <summary>
    /// Equal to worldSize after ResetWorldSize, but after a file load they keep the file's own
    /// dimensions, which SaveMap, DrawTexture and the painting code use.
    /// </summary>
    private int mapHeight;
    private int mapWidth;
    /// <summary>
    /// Index into GetTestNumbers; the default 1 runs 10 scenarios.
    /// </summary>
    private int testNumberIndex = 1;
    /// <summary>
    /// Start and target are 0-based grid coordinates; FindPath adds one to each axis before passing
    /// them to a search.
    /// </summary>
    public (int, int) startPosition = (0, 0); // Start position
    public (int, int) targetPosition; // target position

    /// <summary>
    /// Weight written by ChangeCell2SelectedType when a cell is painted as Way;
    /// ChangeCellDefaultWeight sets it to the dropdown index plus one.
    /// </summary>
    private int cellWeight = 1;
    /// <summary>
    /// Heuristic weight handed to the searches that take one; ChangeW sets it from a slider.
    /// </summary>
    private float w = 1;
    /// <summary>
    /// Guard sight range in cells; UpdateMapWeight4Soldier halves it after scaling by the terrain,
    /// and CalculateFOV overwrites it for generated datasets.
    /// </summary>
    private int SoldierFieldOfView = 16;
    public IGridMap gridMap;  // World grid
    private GridCellScript[,] gridArray;  // World grid
    private CellType selectedCellType = CellType.Way;
    /// <summary>
    /// Selected map in mapNames; changing it clears isMapLoaded so the next benchmark reloads the
    /// map.
    /// </summary>
    private int benchmarkMapIndex;
    /// <summary>
    /// Chance from 0 to 0.5 that CreateRandomWorld turns an ordinary cell into a wall.
    /// </summary>
    private float blockPercent;
    private bool randomPath;

    /// <summary>
    /// When set, ResetWorld and WeightedTerrain place numberOfSoldiers guards that raise the
    /// weights of the cells they see.
    /// </summary>
    private bool weightedTerrain;
    private int numberOfSoldiers;
    private bool ShowInfoOverCells;

    /// <summary>
    /// Side length in pixels of both square textures; every map is scaled to fill it.
    /// </summary>
    private const int mapTextureSize = 2048;
    #endregion

    #region Path finding variables

    /// <summary>
    /// True while a search started from StartFindPath is running; StartFindPath uses it to decide
    /// between starting and stopping.
    /// </summary>
    private bool isStartedPathFinding;
    /// <summary>
    /// Handle of the last search coroutine, kept so StartFindPath can stop it; the two direct-call
    /// searches do not replace it.
    /// </summary>
    private Coroutine searchRoutine;
    /// <summary>
    /// Kept across steps so the last known parent stays highlighted when the current node has no
    /// parent; StartFindPath clears both before each search.
    /// </summary>
    GridCell oldParentNode = null;
    GridCell oldCurrentNode = null;

    /// <summary>
    /// Position of the last guard accepted by ResetSoldierOverMap, the centre for its clustered
    /// placement attempts.
    /// </summary>
    private int lastSoldierX;
    private int lastSoldierY;

    #endregion

    #region Benchmark Methods

    #region Benchmark Members

    /// <summary>
    /// isBenchmarkMode mutes step drawing and makes OnSearchDone only set
    /// isBenchmarkPathFindingDone; isGenerateDatabaseMode makes OnSearchDone return at once;
    /// tryNumber counts calls to AddTryNumber.
    /// </summary>
    private bool isBenchmarkMode;
    private bool isGenerateDatabaseMode;
    private bool isBenchmarkPathFindingDone;
    private int tryNumber;

    // Goal Jump Point Search Variables
    public bool isPreprocessLBFWJPSValid = false;

    // Heuristic Jump Point Search Variables
    public bool isPreprocessLFWJPSValid = false;

    // Suboptimal Jump Point Search Variables
    public bool isPreprocessLWJPSValid = false;


    // Jump Point Search Variables
    public bool isPreprocessJPSValid = false;

    // Weighted Jump Point Search Variables
    public bool isPreprocessWJPSValid = false;

    // Forward Weighted Jump Point Search Variables
    public bool isPreprocessFWJPSValid = false;

    // Jump Point Search 2014 Variables
    public bool isPreprocessJPS2014Valid = false;


    /// <summary>
    /// One wait object reused by DoBenchmarkTest's polling loop so each poll does not allocate a
    /// new one.
    /// </summary>
    private WaitForSeconds benchWaiter = new WaitForSeconds(0.1f);

    #endregion

    #endregion

    #region Map reading variables

    /// <summary>
    /// isMapLoaded tells StartBenchmark whether it must read the selected map first; the two type
    /// flags record which format the last header named.
    /// </summary>
    private bool isMapLoaded = false;
    private bool weightedMap;
    private bool alnonexTypeMap;

    #endregion

    #region All Way weight datas

    /// <summary>
    /// All Known characters are stored here
    /// </summary>
    public static TerrainData[] terrainData = new TerrainData[256];
    #endregion


    #region Benchmark and testing variables

    /// <summary>
    /// Folder holding the plain maps, with its Metadata and Scen subfolders, that
    /// GenerateGurdDatabase reads; OnAddressChange shows its Guards subfolder in
    /// guardDatasetAddress.
    /// </summary>
    [Header("Guards Dataset generator")]
    [SerializeField]
    private InputField weightlessDatasetAddress;
    [SerializeField]
    private Text guardDatasetAddress;

    /// <summary>
    /// Results of CalculateSobelEdges: a Sobel value per cell, WCF as the share of open interior
    /// cells next to a different weight, and SJD as the mean Sobel value; scenarios holds the raw
    /// text of the current map's scenario file.
    /// </summary>
    private float[,] sobelMap;
    private float WCF;
    private float SJD;
    private string scenarios;
    #endregion


    #region Panel Switching
    /// <summary>
    /// Unity calls this once. The textures are created before any world is built because ResetWorld
    /// can paint mapTexture, and the terrain table is read before any guard placement looks up
    /// terrain characters. The last step subscribes to PathUtil's static events.
    /// </summary>
    private void Start()
    {
        // Keeps the player updating, and so the search and benchmark coroutines running, while the
        // window does not have focus.
        Application.runInBackground = true;
        dataPath.text = "Data path: " + Application.dataPath;
        mapTexture = new Texture2D(mapTextureSize, mapTextureSize, TextureFormat.ARGB32, false);
        sobelTexture = new Texture2D(mapTextureSize, mapTextureSize, TextureFormat.ARGB32, false);
        mapImage.texture = mapTexture;
        // Reads Resources/Metadata/Metadata.txt; a missing file stops Start with an exception
        // before the world is built.
        ReadTerrainData(Application.dataPath + "/Resources");
        // Preset 0 gives a 4 by 4 world, small enough to be shown as cells.
        ResetWorldSize(0);  // Reset world size
        ChangeTab(0);
        PathUtil.OnStepDoneEvent += Instance_OnStepDoneEvent;
        PathUtil.OnSearchDoneEvent += OnSearchDone;
        ReadMapsFileNames();
    }

    /// <summary>
    /// Clears every tab first so that only the chosen button is highlighted and only its panel is
    /// active.
    /// </summary>
    public void ChangeTab(int tabIndex)
    {
        CloseAllTabs();
        tabButtons[tabIndex].image.color = selectedTabColor;
        tabPanels[tabIndex].SetActive(true);
    }

    private void CloseAllTabs()
    {
        foreach (var button in tabButtons)
            button.image.color = unSelectedTabColor;
        foreach (var panel in tabPanels)
            panel.SetActive(false);
    }
    #endregion

    /// <summary>
    /// Raised by PathUtil after each search step; in benchmark mode nothing is drawn so that
    /// drawing does not add to the timings.
    /// </summary>
    private void Instance_OnStepDoneEvent()
    {
        if (isBenchmarkMode)
            return;
        
        // The step counter is shown on the step button, which StartFindPath activates only while a
        // search runs.
        stepSearchButton.GetComponentInChildren<Text>().text = "Step: " + PathUtil.stepNumber;
        VisualizeStep();  // Visualize Search Step
        ShowScoreInfo();
    }

    /// <summary>
    /// Writes each cell's scores over the cell object and prints the scan counters, only when the
    /// option is on and the world is under 64 cells a side.
    /// </summary>
    private void ShowScoreInfo()
    {
        
        if (ShowInfoOverCells && worldSize < 64 )
        {
            for (var i = 0; i < worldSize; i++)
            {
                for (var j = 0; j < worldSize; j++)
                {
                    gridArray[i, j].ShowScoreOverCell();
                }
            }

            ConsoleScript.Instance.AddLine("Scanned Node Diagonal: " + PathUtil.scanedNodeDiagonal);
            ConsoleScript.Instance.AddLine("Scanned Node Straight: " + PathUtil.scanedNodeStraight);
        }
    }

    #region Button Click Events
    /// <summary>
    /// Sets the flag that ChangeSearchSpeed clears in manual mode, letting one more step run.
    /// </summary>
    public void NextStepRequest()
    {
        PathUtil.Go2NextStep = true;
    }

    public void RandomPathBenchmarkChange(bool value)
    {
        randomPath = value;
    }
    public void ChangeShowInfoOverCells(bool value)
    {
        ShowInfoOverCells = value;
    }
    /// <summary>
    /// int.Parse throws on empty or non-numeric text, unlike the position fields below, which use
    /// TryParse.
    /// </summary>
    public void ChangeSoldierFieldOfView(string newValue)
    {
        SoldierFieldOfView = int.Parse(newValue);
    }

    public void ChangeNumberOfSoldiers(string newValue)
    {
        numberOfSoldiers = int.Parse(newValue);
    }
    /// <summary>
    /// The label shows two decimals, so 1.234 is shown as 1.23.
    /// </summary>
    public void ChangeW(float newValue)
    {
        w = newValue;
        wText.text = w.ToString("f2");
    }

    /// <summary>
    /// ResetSoldierOverMap always resets cell weights but only places guards when weightedTerrain
    /// is true, so switching it off leaves the map free of guard weight.
    /// </summary>
    public void WeightedTerrain(bool value)
    {
        weightedTerrain = value;
        ResetSoldierOverMap(true);
        if (weightedTerrain)
            soldierPanel.SetActive(true);
        else
            soldierPanel.SetActive(false);
    }

    /// <summary>
    /// Index order must match the dropdown's options; an index outside 0 to 13 leaves the current
    /// method unchanged.
    /// </summary>
    public void ChangeMethod(int value)
    {
        switch (value)
        {
            case 0:
                searchMethod = SearchMethod.WAStar;
                break;
            case 1:
                searchMethod = SearchMethod.AlnonexAlgorithm;
                break;
            case 2:
                searchMethod = SearchMethod.ThetaStar;
                break;
            case 3:
                searchMethod = SearchMethod.JPS2011;
                break;
            case 4:
                searchMethod = SearchMethod.JPS2014;
                break;
            case 5:
                searchMethod = SearchMethod.JPS2011W;
                break;
            case 6:
                searchMethod = SearchMethod.WJPS;
                break;
            case 7:
                searchMethod = SearchMethod.JPSPlus;
                break;
            case 8:
                searchMethod = SearchMethod.WJPSPlus;
                break;
            case 9:
                searchMethod = SearchMethod.FWJPSPlus;
                break;
            case 10:
                searchMethod = SearchMethod.JPS2014Plus;
                break;
            case 11:
                searchMethod = SearchMethod.LWJPS;
                break;
            case 12:
                searchMethod = SearchMethod.LFWJPS;
                break;
            case 13:
                searchMethod = SearchMethod.LBFWJPS;
                break;
        }
    }

    /// <summary>
    /// Maps a preset index to a side length, out-of-range indexes giving 32. Index 2 gives 32 cells
    /// with a layout cell size of 1280 / 32 = 40; larger presets get no cell objects, so their
    /// layout size is never used.
    /// </summary>
    public void ResetWorldSize(int size)
    {
        switch (size)
        {
            case 0:
                worldSize = 4;
                break;
            case 1:
                worldSize = 8;
                break;
            case 2:
                worldSize = 32;
                break;
            case 3:
                worldSize = 64;
                break;
            case 4:
                worldSize = 128;
                break;
            case 5:
                worldSize = 256;
                break;
            case 6:
                worldSize = 512;
                break;
            case 7:
                worldSize = 1024;
                break;
            case 8:
                worldSize = mapTextureSize;
                break;
            default:
                worldSize = 32;
                break;
        }
        // Preset worlds are square, so width and height both follow worldSize.
        mapWidth = mapHeight = worldSize;

        // The target moves to the opposite corner, matching the cells IsInForceWayPos keeps open.
        targetPosition = (worldSize - 1, worldSize - 1);  // Set default end position
        var cellsize = 1280 / worldSize;
        myLayout.cellSize = new Vector2(cellsize, cellsize);
        mapImagePanel.SetActive(false);

        // The texture panel is shown only when the world is too large for cell objects.
        if (worldSize <= MaxSupportedVisualSize)
        {
            mapImagePanel.SetActive(false);
        }
        else
        {
            mapImagePanel.SetActive(true);
        }

        // Passing true destroys and rebuilds the cell objects for the new size.
        ResetWorld(true);   // Then create world
    }

    public void ChangeTestNumber(int index)
    {
        testNumberIndex = index;
    }

    /// <summary>
    /// Clearing isMapLoaded makes StartBenchmark read the newly chosen file instead of reusing the
    /// loaded one.
    /// </summary>
    public void ChangeSecelctedMapIndex(int index)
    {
        isMapLoaded = false;
        benchmarkMapIndex = index;
    }
    /// <summary>
    /// Text that does not parse is ignored. The new value only moves the start used by the next
    /// search or rebuilt world; the cell colours and grid weights are left as they are.
    /// </summary>
    public void ChangeStartX(string val)
    {
        if (int.TryParse(val, out var result))
        {
            startPosition.Item1 = result;
        }
    }

    public void ChangeStartY(string val)
    {
        if (int.TryParse(val, out var result))
        {
            startPosition.Item2 = result;
        }
    }

    public void ChangeEndX(string val)
    {
        if (int.TryParse(val, out var result))
        {
            targetPosition.Item1 = result;
        }
    }

    public void ChangeEndY(string val)
    {
        if (int.TryParse(val, out var result))
        {
            targetPosition.Item2 = result;
        }
    }
    #endregion

    #region Map Methods

    /// <summary>
    /// Rebuilds the whole world: PathUtil's arrays are sized first, then a blank GridMap is filled
    /// cell by cell. With resetView false the data is regenerated but gridArray is left full of
    /// nulls, which CreateRandomWorld tolerates through its null-conditional calls.
    /// </summary>
    public void ResetWorld(bool resetView)
    {
        // PathUtil's shared lists must match the new size before any search or visualisation reads
        // them.
        PathUtil.SetAllList(worldSize, worldSize);
        gridMap = new GridMap(worldSize, worldSize);  // Create a blank world first
        ResetPathLine();

        if (resetView)
        {
            // Destroying every child of this object removes the old cell objects before new ones
            // are made.
            foreach (Transform t in transform)    // Then Reset all cells
                Destroy(t.gameObject);
        }

        // First Create grid visual cells
        gridArray = new GridCellScript[worldSize, worldSize];
        for (short y = 0; y < worldSize; y++)
        {
            for (short x = 0; x < worldSize; x++)
            {
                GridCellScript cellScript = null;
                if (resetView)
                {
                    // Above the visual limit no cell objects are made and the entry in gridArray
                    // stays null.
                    if (worldSize <= MaxSupportedVisualSize)
                    {
                        GameObject cell = Instantiate(cellInstance, transform);
                        cellScript = cell.GetComponent<GridCellScript>();
                        cellScript.transform.SetParent(transform);
                    }
                }

                CreateRandomWorld(x, y, cellScript);
                gridArray[x, y] = cellScript;
            }
        }

        // Large worlds are shown by painting every cell into mapTexture instead.
        if (worldSize > MaxSupportedVisualSize)
        {
            DrawMap();
        }

        if (weightedTerrain)
        {
            ResetSoldierOverMap(resetView);
        }

        // The grid just changed, so any jump tables built for the old grid must not be reused.
        SetAllPreprocessInvalid();
    }

    /// <summary>
    /// An empty point array clears the drawn path; SetAllDirty makes the line redraw.
    /// </summary>
    private void ResetPathLine()
    {
        lineRenderer.Points = new Vector2[0];
        lineRenderer.SetAllDirty();
    }

    /// <summary>
    /// Start and target always get weight 1. Any other cell becomes a wall with weight
    /// GridCell.MaxValue with chance blockPercent, unless IsInForceWayPos keeps it open; with
    /// blockPercent 0.3 about three cells in ten become walls.
    /// </summary>
    private void CreateRandomWorld(short x, short y, GridCellScript cellScript)
    {
        if (x == startPosition.Item1 && y == startPosition.Item2)
        {
            cellScript?.SetType((x, y), CellType.Start);
            gridMap.UpdateCell(x, y, 1, '.');
        }
        else if (x == targetPosition.Item1 && y == targetPosition.Item2)
        {
            cellScript?.SetType((x, y), CellType.Target);
            gridMap.UpdateCell(x, y, 1, '.');
        }
        else
        {
            if (Random.Range(0f, 1f) < blockPercent && !IsInForceWayPos(x, y))
            {
                cellScript?.SetType((x, y), CellType.Wall);
                gridMap.UpdateCell(x, y, GridCell.MaxValue, '@');

            }
            else
            {
                cellScript?.SetType((x, y), CellType.Way);
                gridMap.UpdateCell(x, y, 1, '.');
            }
        }
    }

    /// <summary>
    /// Keeps open (1,0), (1,1) and (0,1) beside the corner (0,0), and (n-2,n-2) and (n-2,n-1) by
    /// the far corner, where n is worldSize; for n = 4 these are (2,2) and (2,3).
    /// </summary>
    private bool IsInForceWayPos(short i, short j)
    {
        if ((i == 1 && j <= 1) ||
            (j == 1 && i == 0) ||
            (i == worldSize - 2 && j >= worldSize - 2) ||
            (j == worldSize - 2 && i == worldSize - 2))
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// Handles a click on a cell in edit mode. Preprocess flags are cleared even when the click is
    /// then ignored. Clicks on the start cell are always ignored, and clicks on the target only
    /// when painting Way or Wall, so the target can still be moved or turned into the start.
    /// </summary>
    public void ChangeCell2SelectedType(GridCellScript clickedCell)
    {
        SetAllPreprocessInvalid();
        if ((clickedCell.position.Item1 == startPosition.Item1 && clickedCell.position.Item2 == startPosition.Item2) ||
           (clickedCell.position.Item1 == targetPosition.Item1 && clickedCell.position.Item2 == targetPosition.Item2 &&
            (selectedCellType == CellType.Way || selectedCellType == CellType.Wall)))
        {
            return;
        }

        switch (selectedCellType)
        {
            case CellType.Way:
            {
                // Painted ways take the chosen default weight and the character '~', so they are
                // distinguished from generated '.' cells.
                gridMap.UpdateCell(clickedCell.position.Item1, clickedCell.position.Item2, cellWeight, '~');
                break;
            }
            case CellType.Wall:
            {
                gridMap.UpdateCell(clickedCell.position.Item1, clickedCell.position.Item2, GridCell.MaxValue, '@');
                break;
            }
            case CellType.Start:
            {
                // The old start cell is only recoloured as a way when it lies inside the map; its
                // stored weight is not changed here.
                if (PathUtil.IsInsideMap(startPosition.Item1, startPosition.Item2))
                {
                    gridArray[startPosition.Item1, startPosition.Item2].ChangeType(CellType.Way);
                }
                startPosition = (clickedCell.position.Item1, clickedCell.position.Item2);
                gridMap.UpdateCell(clickedCell.position.Item1, clickedCell.position.Item2, 1, '.');
                break;
            }
            case CellType.Target:
            {
                if (PathUtil.IsInsideMap(targetPosition.Item1, targetPosition.Item2))
                {
                    gridArray[targetPosition.Item1, targetPosition.Item2].ChangeType(CellType.Way);
                }
                targetPosition = (clickedCell.position.Item1, clickedCell.position.Item2);
                gridMap.UpdateCell(clickedCell.position.Item1, clickedCell.position.Item2, 1, '.');
                break;
            }
        }
        
        // The clicked cell's visual type is updated last, after the grid data and positions are
        // set.
        clickedCell.ChangeType(selectedCellType);
    }

    /// <summary>
    /// Index order must match the cell type dropdown; other indexes keep the current type.
    /// </summary>
    public void ChangeSelectedCellType(int index)
    {
        switch (index)
        {
            case 0:
                selectedCellType = CellType.Way;
                break;
            case 1:
                selectedCellType = CellType.Wall;
                break;
            case 2:
                selectedCellType = CellType.Start;
                break;
            case 3:
                selectedCellType = CellType.Target;
                break;
        }
    }

    /// <summary>
    /// Slider position 0 is manual stepping (delay -1, stepping flag off); positions 1 to 6 give
    /// delays from 1.2 seconds down to 0. The flag is set true first so every non-manual speed
    /// leaves it on. The label shows "Manual", "Max" or a delay such as "0.30 Sec".
    /// </summary>
    public void ChangeSearchSpeed(float index)
    {
        PathUtil.Go2NextStep = true;
        if ((int)index == 0)
        {
            PathUtil.Go2NextStep = false;
            PathUtil.StepDelay = -1;
        }
        else if ((int)index == 1)
            PathUtil.StepDelay = 1.2f;
        else if ((int)index == 2)
            PathUtil.StepDelay = 0.6f;
        else if ((int)index == 3)
            PathUtil.StepDelay = 0.3f;
        else if ((int)index == 4)
            PathUtil.StepDelay = 0.1f;
        else if ((int)index == 5)
            PathUtil.StepDelay = 0.01f;
        else if ((int)index == 6)
            PathUtil.StepDelay = 0f;

        // Exact comparisons work here because the delay was just assigned one of these literal
        // values.
        if (PathUtil.StepDelay == -1)
            speedText.text = "Manual";
        else if (PathUtil.StepDelay == 0)
            speedText.text = "Max";
        else
            speedText.text = PathUtil.StepDelay.ToString("f2") + " Sec";
    }

    /// <summary>
    /// Steps of 0.1 from 0 to 0.5; any other index means no walls. It takes effect at the next
    /// ResetWorld.
    /// </summary>
    public void ChangeBlockPercentage(int value)
    {
        switch (value)
        {
            case 0:
                blockPercent = 0f;
                break;
            case 1:
                blockPercent = 0.1f;
                break;
            case 2:
                blockPercent = 0.2f;
                break;
            case 3:
                blockPercent = 0.3f;
                break;
            case 4:
                blockPercent = 0.4f;
                break;
            case 5:
                blockPercent = 0.5f;
                break;
            default:
                blockPercent = 0f;
                break;
        }
    }

    /// <summary>
    /// Index 0 gives weight 1, index 3 gives weight 4.
    /// </summary>
    public void ChangeCellDefaultWeight(int index)
    {
        cellWeight = index + 1;
    }
    #endregion

    /// <summary>
    /// One button both starts and stops. Stopping ends the search coroutine and hides the step
    /// button; starting clears the old path and cell colours, then calls FindPath. OnSearchDone
    /// also calls this while a search is marked running, which takes the stop branch and resets the
    /// buttons.
    /// </summary>
    public void StartFindPath()
    {
        if (isStartedPathFinding)    // Stop Searching
        {
            startSearchButton.GetComponentInChildren<Text>().text = "Start";
            startSearchButton.image.color = normalButtonColor;
            if (searchRoutine != null)
            {
                StopCoroutine(searchRoutine);
            }
            stepSearchButton.gameObject.SetActive(false);
            isStartedPathFinding = false;
        }
        else     // Start Search
        {
            ResetPathLine();
            oldParentNode = null;
            oldCurrentNode = null;
            
            // If world size is small enough to show cells, reset all cells color
            if (worldSize <= MaxSupportedVisualSize)
            {
                // Every entry exists in this branch because small worlds get a cell object for
                // each position.
                foreach(var cell in gridArray)
                    cell.ResetColor();
            }
            isStartedPathFinding = true;
            stepSearchButton.gameObject.SetActive(true);
            startSearchButton.GetComponentInChildren<Text>().text = "Stop";
            startSearchButton.image.color = StopButtonColor;
            FindPath();
        }
    }

    #region Path finding methods

    /// <summary>
    /// Starts a search with the chosen method. PathUtil's timers and counters are static and
    /// shared, so each one is zeroed before the run. Positions are shifted by one on each axis for
    /// the search grid, so start (0,0) is passed as (1,1).
    /// </summary>
    public void FindPath()
    {
        PathUtil.totalWatch.Reset();
        PathUtil.ExpandWatch.Reset();
        PathUtil.ScanWatch.Reset();
        PathUtil.StraightScanWatch.Reset();
        PathUtil.weigtedWatch.Reset();
        PathUtil.uniformWatch.Reset();
        PathUtil.ResetAllList();                    // Reset PathSearch Variables
        PathUtil.stepNumber = 0;
        PathUtil.scanedNodeDiagonal = 0;
        PathUtil.scanedNodeStraight = 0;
        PathUtil.scanedNodeWeighted = 0;
        PathUtil.scanedNodeUniform = 0;
        PathUtil.expandedNode = 0;
        PathUtil.expandedNeighborNode = 0;
        PathUtil.maxOpenListLength = 0;
        PathUtil.distNumber = 0;
        PathUtil.distNumberAll = 0;
        PathUtil.fScore.Clear();
        // Builds or clears the chosen method's jump tables before the search reads them.
        CheckPreprocess();
        switch (searchMethod)
        {
            case SearchMethod.JPS2011:
                searchRoutine = StartCoroutine(JPS2011.FindPath(gridMap, (startPosition.Item1 + 1, startPosition.Item2 + 1), (targetPosition.Item1 + 1, targetPosition.Item2 + 1), w));
                break;
            case SearchMethod.WAStar:
                searchRoutine = StartCoroutine(WAStar.FindPath(gridMap, (startPosition.Item1 + 1, startPosition.Item2 + 1), (targetPosition.Item1 + 1, targetPosition.Item2 + 1), true, w));
                break;
            case SearchMethod.AlnonexAlgorithm:
                // Alnonex and Theta* return their result at once instead of running as coroutines.
                PathUtil.result = AlnonexAlgorithm.FindPath(gridMap, (startPosition.Item1 + 1, startPosition.Item2 + 1), (targetPosition.Item1 + 1, targetPosition.Item2 + 1), true);
                break;
            case SearchMethod.ThetaStar:
                PathUtil.result = ThetaStar.FindPath(gridMap, (startPosition.Item1 + 1, startPosition.Item2 + 1), (targetPosition.Item1 + 1, targetPosition.Item2 + 1), true);
                break;
            case SearchMethod.JPS2014:
                searchRoutine = StartCoroutine(JPS2014.FindPath(gridMap, (startPosition.Item1 + 1, startPosition.Item2 + 1), (targetPosition.Item1 + 1, targetPosition.Item2 + 1), true));
                break;
            case SearchMethod.JPS2011W:
                searchRoutine = StartCoroutine(JPS2011W.FindPath(gridMap, (startPosition.Item1 + 1, startPosition.Item2 + 1), (targetPosition.Item1 + 1, targetPosition.Item2 + 1), true, w));
                break;
            case SearchMethod.WJPS:
                searchRoutine = StartCoroutine(WJPS.FindPath(gridMap, (startPosition.Item1 + 1, startPosition.Item2 + 1), (targetPosition.Item1 + 1, targetPosition.Item2 + 1), true, w));
                break;
            case SearchMethod.JPSPlus:
                searchRoutine = StartCoroutine(JPSPlus.FindPath(gridMap, (startPosition.Item1 + 1, startPosition.Item2 + 1), (targetPosition.Item1 + 1, targetPosition.Item2 + 1), w));
                break;
            case SearchMethod.WJPSPlus:
                searchRoutine = StartCoroutine(WJPSPlus.FindPath(gridMap, (startPosition.Item1 + 1, startPosition.Item2 + 1), (targetPosition.Item1 + 1, targetPosition.Item2 + 1), true, w));
                break;
            case SearchMethod.FWJPSPlus:
                searchRoutine = StartCoroutine(FWJPSPlus.FindPath(gridMap, (startPosition.Item1 + 1, startPosition.Item2 + 1), (targetPosition.Item1 + 1, targetPosition.Item2 + 1), true, w));
                break;
            case SearchMethod.JPS2014Plus:
                searchRoutine = StartCoroutine(JPS2014Plus.FindPath(gridMap, (startPosition.Item1 + 1, startPosition.Item2 + 1), (targetPosition.Item1 + 1, targetPosition.Item2 + 1), false));
                break;
            case SearchMethod.LWJPS:
                searchRoutine = StartCoroutine(LWJPS.FindPath(gridMap, (startPosition.Item1 + 1, startPosition.Item2 + 1), (targetPosition.Item1 + 1, targetPosition.Item2 + 1), true, w));
                break;
            case SearchMethod.LFWJPS:
                searchRoutine = StartCoroutine(LFWJPS.FindPath(gridMap, (startPosition.Item1 + 1, startPosition.Item2 + 1), (targetPosition.Item1 + 1, targetPosition.Item2 + 1), true, w));
                break;
            case SearchMethod.LBFWJPS:
                searchRoutine = StartCoroutine(LBFWJPS.FindPath(gridMap, (startPosition.Item1 + 1, startPosition.Item2 + 1), (targetPosition.Item1 + 1, targetPosition.Item2 + 1), true, w));
                break;
        }
    }

    /// <summary>
    /// Builds the tables for the current method only, and only when its flag is false; the flag
    /// stays true until SetAllPreprocessInvalid clears it. The table builds are timed and logged.
    /// The lazy variants only drop or clear their stored jump points here.
    /// </summary>
    private void CheckPreprocess()
    {
        if (!isPreprocessJPSValid && searchMethod == SearchMethod.JPSPlus)
        {
            Stopwatch watch = new Stopwatch();
            watch.Start();
            JPSPlus.PreProcessGrid(gridMap);
            watch.Stop();
            Debug.Log("Preprocess Time: " + watch.Elapsed.TotalMilliseconds);
            isPreprocessJPSValid = true;
        }
        
        if (!isPreprocessWJPSValid && searchMethod == SearchMethod.WJPSPlus)
        {
            Stopwatch watch = new Stopwatch();
            watch.Start();
            WJPSPlus.PreProcessGrid(gridMap);
            watch.Stop();
            Debug.Log("Preprocess Time: " + watch.Elapsed.TotalMilliseconds);
            isPreprocessWJPSValid = true;
        }

        if (!isPreprocessFWJPSValid && searchMethod == SearchMethod.FWJPSPlus)
        {
            Stopwatch watch = new Stopwatch();
            watch.Start();
            FWJPSPlus.PreProcessGrid(gridMap);
            watch.Stop();
            Debug.Log("Preprocess Time: " + watch.Elapsed.TotalMilliseconds);
            isPreprocessFWJPSValid = true;
        }
        
        if (!isPreprocessJPS2014Valid && searchMethod == SearchMethod.JPS2014Plus)
        {
            Stopwatch watch = new Stopwatch();
            watch.Start();
            JPS2014Plus.PreProcessGrid(gridMap);
            watch.Stop();
            Debug.Log("Preprocess Time: " + watch.Elapsed.TotalMilliseconds);
            isPreprocessJPS2014Valid = true;
        }

        if (!isPreprocessLWJPSValid && searchMethod == SearchMethod.LWJPS)
        {
            LWJPS.jp = null;
            isPreprocessLWJPSValid = true;
        }

        if (!isPreprocessLFWJPSValid  && searchMethod == SearchMethod.LFWJPS)
        {
            LFWJPS.jp = null;
            isPreprocessLFWJPSValid = true;
        }

        if (!isPreprocessLBFWJPSValid && searchMethod == SearchMethod.LBFWJPS)
        {
            LBFWJPS.ClearJPLists();
            isPreprocessLBFWJPSValid = true;
        }
    }

    /// <summary>
    /// Called when a search finishes. Dataset and benchmark modes are checked first so internal
    /// searches print nothing. Otherwise it prints the statistics, resets the buttons and draws the
    /// path, or reports that no path was found.
    /// </summary>
    public void OnSearchDone()
    {
        if (isGenerateDatabaseMode)
            return;

        if (isBenchmarkMode)
        {
            isBenchmarkPathFindingDone = true;
            return;
        }

        ConsoleScript.Instance.AddLine("******************************************");
        if (PathUtil.result.Item1)
        {
            ConsoleScript.Instance.AddLine("Search Method: " + searchMethod);
            ConsoleScript.Instance.AddLine("Search Time  : " + PathUtil.totalWatch.Elapsed.TotalMilliseconds + " Milliseconds");
            ConsoleScript.Instance.AddLine("Path Length  : " + PathUtil.result.Item2);
            // Per-node times are milliseconds divided by the count and times 1000, so 2 ms over
            // 400 expanded nodes prints 5.00; a zero count prints Infinity or NaN, because the
            // division is in double.
            ConsoleScript.Instance.AddLine("Expanded Node: " + PathUtil.expandedNode + "  Time: " + PathUtil.ExpandWatch.Elapsed.TotalMilliseconds.ToString("F2")+ "  Per Node(us): " + (PathUtil.ExpandWatch.Elapsed.TotalMilliseconds  / PathUtil.expandedNode * 1000).ToString("F2"));
            ConsoleScript.Instance.AddLine("Expanded Neighbor: " + PathUtil.expandedNeighborNode);
            ConsoleScript.Instance.AddLine("Scanned Node : " + (PathUtil.scanedNodeDiagonal + PathUtil.scanedNodeStraight) + "  Time: " + PathUtil.ScanWatch.Elapsed.TotalMilliseconds.ToString("F2")  + "  Per Node(us): " + (PathUtil.ScanWatch.Elapsed.TotalMilliseconds / (PathUtil.scanedNodeDiagonal + PathUtil.scanedNodeStraight) * 1000).ToString("F2"));
            ConsoleScript.Instance.AddLine("Scanned Node Diagonal: " + PathUtil.scanedNodeDiagonal);
            ConsoleScript.Instance.AddLine("Scanned Node Straight: " + PathUtil.scanedNodeStraight + "  Time: " + PathUtil.StraightScanWatch.Elapsed.TotalMilliseconds.ToString("F2") + "   Time Per Node(us): " + (PathUtil.StraightScanWatch.Elapsed.TotalMilliseconds / PathUtil.scanedNodeStraight * 1000).ToString("F2"));
            ConsoleScript.Instance.AddLine("OpenList max length: " + PathUtil.maxOpenListLength);

            // Weighted based method
            if(searchMethod == SearchMethod.WJPSPlus || searchMethod == SearchMethod.JPS2011W || searchMethod == SearchMethod.WJPS)
            {
                ConsoleScript.Instance.AddLine("Scanned Node Uniform: " + PathUtil.scanedNodeUniform + "   Time Per Node(us): " + (PathUtil.uniformWatch.Elapsed.TotalMilliseconds / PathUtil.scanedNodeUniform * 1000).ToString("F2") );
                ConsoleScript.Instance.AddLine("Scanned Node Weighted: " + PathUtil.scanedNodeWeighted  + "   Time Per Node(us): " + (PathUtil.weigtedWatch.Elapsed.TotalMilliseconds / PathUtil.scanedNodeWeighted * 1000).ToString("F2"));
            }

            // Each lazy method keeps its own timer for saving jump points, so the timer matching
            // the method is printed.
            if (searchMethod == SearchMethod.LWJPS)
                ConsoleScript.Instance.AddLine("Laze jump point save time: " + LWJPS.saveJPWatch.Elapsed.TotalMilliseconds.ToString("F2") + " Milliseconds");

            if (searchMethod == SearchMethod.LFWJPS)
                ConsoleScript.Instance.AddLine("Laze jump point save time: " + LFWJPS.saveJPWatch.Elapsed.TotalMilliseconds.ToString("F2") + " Milliseconds");

            if (searchMethod == SearchMethod.LBFWJPS)
                ConsoleScript.Instance.AddLine("Laze jump point save time: " + LBFWJPS.saveJPWatch.Elapsed.TotalMilliseconds.ToString("F2") + " Milliseconds");

            // Calling StartFindPath while a search is running toggles it to the stopped state and
            // resets the buttons before the path is drawn; a search that finds no path does the same.
            StartFindPath();
            ShowPath(PathUtil.result.Item3, SearchMethod.WAStar);   // Then Show stored path
        }
        else
        {
            // The no-path case also calls StartFindPath so the start button returns to its idle
            // state.
            ConsoleScript.Instance.AddLine("No Path found");
            StartFindPath();
        }
    }
    #endregion

    /// <summary>
    /// Colours the closed and open sets, then the current node and its parent, onto the cell
    /// objects. PathUtil stores its sets as flat arrays over the bordered search grid, and the
    /// minus one on each axis converts back to gridArray's 0-based index.
    /// </summary>
    public void VisualizeStep()
    {

        // Cell objects exist only for small worlds, so larger searches are not drawn.
        if (PathUtil.width > MaxSupportedVisualSize)
            return;

        for (int i = 0; i < PathUtil.closeSet.Length - PathUtil.height; i++)
        {
            // Index i maps to x = i / height and y = i % height, so row zero and the border columns
            // are skipped. On a 6-wide bordered grid, i = 7 maps to gridArray[0, 0].
            if (i / PathUtil.height == 0 || (i % PathUtil.height == 0 || i % PathUtil.height == PathUtil.height - 1))
                continue;
            if (PathUtil.closeSet[i])
                gridArray[i / PathUtil.height - 1, i % PathUtil.height - 1].SetColor(ColorType.CloseList);
        }

        // Open cells are coloured after closed cells, so a cell marked in both sets shows as open.
        for (int i = 0; i < PathUtil.openSet.Length - PathUtil.height; i++)
        {
            if (i / PathUtil.height == 0 || (i % PathUtil.height == 0 || i % PathUtil.height == PathUtil.height - 1))
                continue;
            if (PathUtil.openSet[i])
                gridArray[i / PathUtil.height - 1, i % PathUtil.height - 1].SetColor(ColorType.OpenList);
        }

        // The first entry of the fScore queue is taken as the current node.
        oldCurrentNode = PathUtil.fScore.First;
        // The parent is only replaced when the current node has one, so the previous parent stays
        // highlighted otherwise.
        if(PathUtil.GetParent(oldCurrentNode.x, oldCurrentNode.y) != null)
            oldParentNode = PathUtil.GetParent(oldCurrentNode.x, oldCurrentNode.y);

        gridArray[oldCurrentNode.x - 1, oldCurrentNode.y - 1].SetColor(ColorType.CurrentNode);
        if (oldParentNode != null)
            gridArray[oldParentNode.x - 1, oldParentNode.y - 1].SetColor(ColorType.ParentNode);
    }

    /// <summary>
    /// Shows a clicked cell's position and scores. The F score is found by scanning the fScore
    /// queue for the same cell, and "Max" is shown when it is not queued; a G score equal to
    /// PathUtil.ImpassableCost is shown as "Max".
    /// </summary>
    public void ShowCellInfo(GridCellScript cell)
    {
        nodePosText.text = $"X:{cell.position.Item1,-4}  Y:{cell.position.Item2,-4}";
        var cellcore = (GridCell)gridMap.GetCell(cell.position.Item1, cell.position.Item2);
        bool hasCell = false;
        if (PathUtil.fScore != null)
        {
            foreach (GridCell o in PathUtil.fScore)
            {
                if (o == cellcore)
                {
                    nodeFscoreText.text = $"F Score: {o.Priority:f2}";
                    hasCell = true;
                    break;
                }
            }
            if (!hasCell)
                nodeFscoreText.text = $"F Score: Max";
        }
        if (PathUtil.GetGScore(cellcore.x, cellcore.y) != PathUtil.ImpassableCost)
            nodeGScoreText.text = $"G Score: {PathUtil.GetGScore(cellcore.x, cellcore.y):f2}";
        else
            nodeGScoreText.text = $"G Score: Max";

    }

    /// <summary>
    /// Drawing goes through a coroutine so it can wait before changing the line.
    /// </summary>
    public void ShowPath(List<IGridCell> path, SearchMethod method)
    {
        StartCoroutine(ShowPathLine(path));
    }

    /// <summary>
    /// Waits half a second, then turns each path cell into a point in 0 to 1 space, taking the list
    /// from last to first. The search coordinates have a border, so one is subtracted; y is flipped
    /// so row 0 is at the top. With worldSize 4, a cell at (1,1) becomes (0.125, 0.875).
    /// </summary>
    IEnumerator ShowPathLine(List<IGridCell> path)
    {
        yield return new WaitForSeconds(.5f);
        var points = new Vector2[path.Count];
        var cellSize = 1.0f / worldSize;
        for (int i = 1; i <= path.Count; i++)
        {
            points[i - 1] = new Vector2(((path[path.Count - i].GetX() - 1) * cellSize + cellSize / 2), 1.0f - ((path[path.Count - i].GetY() - 1) * cellSize + cellSize / 2));
        }
        lineRenderer.Points = points;
        lineRenderer.SetAllDirty();
    }

    /// <summary>
    /// Counts attempts across one benchmark run; after 1000 it logs and returns false so the caller
    /// stops. DoBenchmarkTest sets the count back to zero at its start.
    /// </summary>
    private bool AddTryNumber()
    {
        tryNumber++;
        if (tryNumber > 1000)
        {
            Debug.LogError("Limit reached");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Resets the weight of every walkable cell, then places numberOfSoldiers guards on cells that
    /// hold no guard and are not walls. A rejected cell decrements i so the guard is retried, and
    /// every try, accepted or not, uses one of 10000 attempts. Each accepted guard doubles the
    /// weight of the cells it sees through UpdateMapWeight4Soldier.
    /// </summary>
    public void ResetSoldierOverMap(bool resetView)
    {
        SetAllPreprocessInvalid();

        for (int i = 0; i < worldSize; i++)
        {
            for (int j = 0; j < worldSize; j++)
            {
                if (gridMap.IsWalkable(i, j))
                {
                    gridMap.ResetCellWeight(i, j);
                }

                // Cell visuals are reset only when they exist and the caller asked for a view
                // reset.
                if (worldSize <= MaxSupportedVisualSize)
                {
                    if (resetView)
                    {
                        gridArray[i, j].HideSoldier();
                        gridArray[i, j].ResetColor();
                    }
                }
            }
        }


        var attempt = 10000;

        if (weightedTerrain)
        {
            for (int i = 0; i < numberOfSoldiers; i++)
            {
                attempt--;

                if (attempt <= 0)
                {
                    Debug.LogError("Failed to Reset All soldier: " + i);
                    break;
                }

                int x;
                int y;

                // Tries 1001 to 1999 sample within 32 cells of the last accepted guard, clamped to
                // 1 up to one less than the size; with the last guard at x = 10 on a 100-wide map,
                // x is drawn from 1 to 41. Every other try samples the whole map.
                if (attempt > 8000 && attempt < 9000)
                {
                    x = Random.Range(Mathf.Max(1, lastSoldierX - 32), Mathf.Min(lastSoldierX + 32, mapWidth - 1));
                    y = Random.Range(Mathf.Max(1, lastSoldierY - 32), Mathf.Min(lastSoldierY + 32, mapHeight - 1));
                }
                else
                {
                    x = Random.Range(0, mapWidth);
                    y = Random.Range(0, mapHeight);
                }

                // Cells already holding a guard or at GridCell.MaxValue are rejected.
                if (gridMap.GetCell(x, y).HasSoldier() || gridMap.GetCell(x, y).GetWeight() == GridCell.MaxValue)
                {
                    i--;
                    continue;
                }
                lastSoldierX = x;
                lastSoldierY = y;
                gridMap.GetCell(x,y).SetSoldier(true);

                UpdateMapWeight4Soldier(x,y, resetView);
                if (worldSize <= MaxSupportedVisualSize)
                {
                    gridArray[x, y].ShowSoldier();
                }
            }
        }
    }

    #region Benchmark Methods

    /// <summary>
    /// Shows how many jump-table entries point at each interior cell, for small worlds only.
    /// CheckPreprocess makes sure the current method's tables exist; methods without tables log an
    /// error and stop. For each cell and each of four directions, a stored target inside the border
    /// adds one to the target cell's count, then each cell colours itself from its count.
    /// </summary>
    private void ShowPreprocessedJumpPoint()
    {
        if (PathUtil.width >= MaxSupportedVisualSize)
            return;
        
        CheckPreprocess();
        GridCell[][][] jpCell = null;
        StoredJumpNode[][][] jpPlus = null;

        switch (searchMethod)
        {
            case SearchMethod.JPSPlus:
                jpCell = JPSPlus.jp;
                break;
            case SearchMethod.WJPSPlus:
                jpPlus = WJPSPlus.jp;
                break;
            case SearchMethod.FWJPSPlus:
                jpPlus = FWJPSPlus.jp;
                break;
            case SearchMethod.JPS2014Plus:
                jpCell = JPS2014Plus.jp;
                break;
            default:
                Debug.LogError("Current method dosen't support preprocess");
                return;
        }

        foreach (GridCellScript t in gridArray)
            t.jumpPointNumber = 0;
        for (int y = 1; y < PathUtil.height - 1; y++)
        {
            for (int x = 1; x < PathUtil.width - 1; x++)
            {
                for (int i = 0; i < 4; i++)
                {
                    // The weighted table variants store entries that wrap the target cell, so the
                    // two table kinds are read through different fields.
                    if (searchMethod != SearchMethod.FWJPSPlus && searchMethod != SearchMethod.WJPSPlus)
                    {
                        if (jpCell[x][y][i] != null && jpCell[x][y][i].x > 0 && jpCell[x][y][i].x < PathUtil.width - 1 && jpCell[x][y][i].y > 0 && jpCell[x][y][i].y < PathUtil.height - 1)
                        {
                            gridArray[jpCell[x][y][i].x - 1, jpCell[x][y][i].y - 1].jumpPointNumber++;
                        }
                    }
                    else
                    {
                        if (jpPlus[x][y][i] != null && jpPlus[x][y][i].cell.x > 0 && jpPlus[x][y][i].cell.x < PathUtil.width - 1 && jpPlus[x][y][i].cell.y > 0 && jpPlus[x][y][i].cell.y < PathUtil.height - 1)
                            {
                            gridArray[jpPlus[x][y][i].cell.x - 1, jpPlus[x][y][i].cell.y - 1].jumpPointNumber++;
                        }
                    }
                }
            }
        }

        foreach (GridCellScript t in gridArray)
            t.ShowJPColor();
    }

    private void HideJumpPoints()
    {
        foreach (GridCellScript t in gridArray)
            t.HideJPColor();
    }

    /// <summary>
    /// Called by the jump point toggle.
    /// </summary>
    public void ShowJumpPointChange(bool value)
    {
        if (value)
            ShowPreprocessedJumpPoint();
        else
            HideJumpPoints();
    }

    /// <summary>
    /// Runs each scenario in turn with drawing muted and StepDelay set to 0. After starting each
    /// search it polls every 0.1 seconds until OnSearchDone sets isBenchmarkPathFindingDone. It
    /// counts failed searches, records each total search time, writes all times to a text file,
    /// prints the mean and restores the previous step delay.
    /// </summary>
    public IEnumerator DoBenchmarkTest(List<((int, int), (int, int))> scenarios)
    {
        isBenchmarkMode = true;
        var benchResult = new float[scenarios.Count];
        tryNumber = 0;
        // The user's speed setting is kept so it can be restored after the run.
        var oldDelay = PathUtil.StepDelay;
        PathUtil.StepDelay = 0;
        int blockedPath = 0;
        for (int j = 0; j < scenarios.Count; j++)
        {
            WaitingPanelScriptP2D.Instance.UpdateText("Benchmark " + (j + 1) + "/" + scenarios.Count +
                                                    " Scenarioes\n" + ((float)(j * 100) / scenarios.Count).ToString("f1") + "%");
            isBenchmarkPathFindingDone = false;
            if (scenarios.Count == 0)
            {
                ResetWorld(false);
                if (!AddTryNumber())
                {
                    break;
                }

                if (randomPath)
                {
                    int x;
                    int y;
                    //find a reachable cell
                    do
                    {
                        x = Random.Range(0, worldSize);
                        y = Random.Range(0, worldSize);
                    } while (!gridMap.IsWalkable(x,y));

                    //find a reachable cell
                    int x1;
                    int y1;
                    do
                    {
                        x1 = Random.Range(0, worldSize);
                        y1 = Random.Range(0, worldSize);
                    } while (!gridMap.IsWalkable(x1,y1));

                    startPosition = (x, y);
                    targetPosition = (x1, y1);
                }
                else
                {
                    startPosition = (0,0);
                    targetPosition = (worldSize - 1, worldSize - 1);
                }
            }
            else
            {
                // Scenario coordinates replace the current start and target as given, without any
                // check against the loaded map.
                startPosition = scenarios[j].Item1;  // Set default start position
                targetPosition = scenarios[j].Item2;  // Set default end position
            }

            FindPath();
            while (!isBenchmarkPathFindingDone)
            {
                yield return benchWaiter;
            }

            // A search that found no path is counted, and its time is still recorded.
            if (!PathUtil.result.Item1)
            {
                blockedPath++;
            }
            yield return new WaitForSeconds(.01f);
            ConsoleScript.Instance.AddLine(j + "-" + PathUtil.result.Item1 + "-Time: " + PathUtil.totalWatch.Elapsed.TotalMilliseconds.ToString("f3") + "   Length: " + PathUtil.result.Item2);
            benchResult[j] = (float)PathUtil.totalWatch.Elapsed.TotalMilliseconds;

        }

        PathUtil.StepDelay = oldDelay;

        // The file name comes from the world size and wall chance, so a 64-cell world with 0.3
        // walls writes Result_64_0.3.txt relative to the working folder.
        using (var writer = new StreamWriter("Result_" + worldSize + "_" + blockPercent + ".txt"))
        {
            double sum = 0;
            for (var i = 0; i < scenarios.Count; i++)
            {
                writer.WriteLine(benchResult[i]);
                sum += benchResult[i];
            }

            ConsoleScript.Instance.AddLine("Blocked Path: " + blockedPath);
            // The mean is taken over every search written to the file, failed ones included.
            ConsoleScript.Instance.AddLine("Done with mean: " + sum / scenarios.Count);
        }

        WaitingPanelScriptP2D.Instance.Hide();
        isBenchmarkMode = false;
        // After the run the last search's path is drawn.
        StartCoroutine(ShowPathLine(PathUtil.result.Item3));
    }
    #endregion

    #region Map Methods
    /// <summary>
    /// Doubles the weight of every cell one guard can see. The reach is the guard's field of view
    /// times its terrain's FOVMultiplyer, halved and truncated: 16 times 1.0 gives 8, so the box
    /// runs from x - 8 up to but not including x + 8, clamped to the world. Without walls in the
    /// box every cell counts as seen; otherwise each cell needs IsInFOV. The changed cells are
    /// repainted and the texture applied.
    /// </summary>
    private void UpdateMapWeight4Soldier(int x,int y, bool resetView)
    {
        char terrain = gridMap.GetCell(x, y).GetChar();
        int visibility = (int)((terrainData[terrain].FOVMultiplyer * SoldierFieldOfView) / 2);
        int minX = Mathf.Max(0, x - visibility);
        int maxX = Mathf.Min(worldSize, x + visibility);
        int minY = Mathf.Max(0, y - visibility);
        int maxY = Mathf.Min(worldSize, y + visibility);

        // PathUtil's size includes a border cell on each side, so two are removed to get the pixel
        // size of one map cell.
        float blockWidth = mapTextureSize / (PathUtil.width - 2f);
        float blockHeight = mapTextureSize / (PathUtil.height - 2f);
        bool impassableNodeInFOV = CheckHasImpassableNodeInFOV(minX, maxX, minY, maxY);

        for (int nX = minX; nX < maxX; nX++)
        {
            for (int nY = minY; nY < maxY; nY++)
            {
                if(!impassableNodeInFOV || IsInFOV((GridCell)gridMap.GetCell(x,y), (GridCell)gridMap.GetCell(nX,nY)))
                {
                    // Each guard doubles a seen cell once, so base weight 1 seen by three guards
                    // reaches 8; the cap of 0x100000 stops further growth.
                    var cellWeight = Math.Min(0x100000, gridMap.GetCell(nX,nY).GetWeight() * 2);
                    gridMap.UpdateCell(nX,nY, cellWeight, '~');
                    if (worldSize <= MaxSupportedVisualSize & resetView)
                    {
                        gridArray[nX, nY].ResetColor();
                    }
                    else if (gridMap.GetCell(nX, nY).GetWeight() == terrainData[gridMap.GetCell(nX, nY).GetChar()].weight)
                    {
                        PaintBlock(nX, nY, terrainData[gridMap.GetCell(nX, nY).GetChar()].color, blockWidth, blockHeight);
                    }
                    else
                    {
                        switch (cellWeight)
                        {
                            case 1:
                                PaintBlock(nY, nX, Color.white, blockWidth, blockHeight);
                                break;
                            case 2:
                                PaintBlock(nX, nY, red1, blockWidth, blockHeight);
                                break;
                            case 4:
                                PaintBlock(nX, nY, red2, blockWidth, blockHeight);
                                break;
                            case 8:
                                PaintBlock(nX, nY, red3, blockWidth, blockHeight);
                                break;
                            case 16:
                                PaintBlock(nX, nY, red4, blockWidth, blockHeight);
                                break;
                            case 32:
                                PaintBlock(nX, nY, red5, blockWidth, blockHeight);
                                break;
                            case 64:
                                PaintBlock(nX, nY, red6, blockWidth, blockHeight);
                                break;
                            case 128:
                                PaintBlock(nX, nY, red7, blockWidth, blockHeight);
                                break;
                            case 256:
                                PaintBlock(nX, nY, red8, blockWidth, blockHeight);
                                break;
                            default:
                                PaintBlock(nX, nY, red9, blockWidth, blockHeight);
                                break;
                        }
                    }
                }
            }
        }

        mapTexture.Apply();
    }

    /// <summary>
    /// Returns true as soon as one wall lies in the box, so the costly per-cell visibility checks
    /// run only when something can block sight.
    /// </summary>
    private bool CheckHasImpassableNodeInFOV(int minX, int maxX, int minY, int maxY)
    {
        for (int nX = minX; nX < maxX; nX++)
        {
            for (int nY = minY; nY < maxY; nY++)
            {
                if (gridMap.GetCell(nX, nY).GetWeight() == GridCell.MaxValue)
                {
                    return true;
                }
            }
        }

        return false;
    }
    /// <summary>
    /// A cell counts as seen when a weightless search limited to twice the field of view finds a
    /// path shorter than 1.1 times the heuristic distance, so with a heuristic of 10 the path must
    /// be under 11. PathUtil's shared state is reset first because this search reuses it.
    /// </summary>
    private bool IsInFOV(GridCell parent, GridCell target)
    {
        if (parent.IsEquals(target))
            return true;
        PathUtil.ResetAllList();
        PathUtil.stepNumber = 0;
        PathUtil.scanedNodeDiagonal = 0;
        PathUtil.scanedNodeStraight = 0;
        PathUtil.scanedNodeWeighted = 0;
        PathUtil.scanedNodeUniform = 0;
        PathUtil.expandedNode = 0;
        PathUtil.expandedNeighborNode = 0;
        PathUtil.maxOpenListLength = 0;
        PathUtil.distNumber = 0;
        PathUtil.distNumberAll = 0;
        PathUtil.fScore.Clear();
        // The search is bounded by twice the field of view. It is internal, so OnSearchDone skips
        // it as it skips the data set's searches.
        bool generating = isGenerateDatabaseMode;
        isGenerateDatabaseMode = true;
        WAStarWeightless.FindPath(gridMap, (parent.x, parent.y), (target.x, target.y), SoldierFieldOfView * 2);
        isGenerateDatabaseMode = generating;
        // A path forced to bend around a wall is longer than the direct distance, so the cell is
        // treated as hidden.
        if (PathUtil.result.Item1 && PathUtil.result.Item2 < PathUtil.HursticDistance(parent, target, 1) * 1.1f)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Reading runs as a coroutine so the progress panel can update between row batches.
    /// </summary>
    public void LoadMap()
    {
        StartCoroutine(ReadSelectedMapFromFile());
    }

    public void BenchmarkRequested()
    {
        StartCoroutine(StartBenchmark());
    }

    /// <summary>
    /// Reads the selected map first when it is not loaded, polling every quarter second until the
    /// reader marks it done, then starts the scenario run.
    /// </summary>
    public IEnumerator StartBenchmark()
    {
        if (!isMapLoaded)
        {
            StartCoroutine(ReadSelectedMapFromFile());
            while (!isMapLoaded)
            {
                yield return new WaitForSeconds(.25f);
            }
        }

        StartCoroutine(BenchmarkScenarios());
    }

    /// <summary>
    /// Reads the selected map file from Resources. The first line chooses the format: "exponent",
    /// "alnonex", "uniform", or weighted when none of these match, the exponent check winning over
    /// the weighted flag. Height and width follow, then a line that is skipped, then one text row
    /// per map row. Each character sets a cell's weight and character and paints its block.
    /// </summary>
    private IEnumerator ReadSelectedMapFromFile()
    {
        weightedMap = false;
        alnonexTypeMap = false;
        WaitingPanelScriptP2D.Instance.Show("Load map",WaitingIcon.WIFI,true);

        // The map must be in mapNames; an index outside the list throws before anything is read.
        var mapName = mapNames[benchmarkMapIndex];

        yield return new WaitForSeconds(.1f);
        
        using (StreamReader reader = new StreamReader(Application.dataPath + "/Resources/" + mapName))
        {
            // read first line as header
            var line = reader.ReadLine();
            bool exponentMap = line.Contains("exponent");
            if (line.Contains("alnonex"))
            {
                alnonexTypeMap = true;
            }
            else if (!line.Contains("uniform"))
            {

                weightedMap = true;
            }

            // Each size line must hold one space and the number after it, as in "height 512".
            mapHeight = int.Parse(reader.ReadLine().Split(' ')[1]);
            mapWidth = int.Parse(reader.ReadLine().Split(' ')[1]);
            // A 512-wide map gets 2048 / 512 = 4 pixels per cell.
            float blockWidth = mapTextureSize / (float)mapWidth;
            float blockHeight = mapTextureSize / (float)mapHeight;
            reader.ReadLine();

            // The world is made square from the larger side, and cells are indexed as (column,
            // row).
            worldSize = (short)Math.Max(mapWidth, mapHeight);

            // first create a world regardless of we are in test mode and need to show path or not
            ResetWorld(true);

            // Cells are written as (column, row), so character j of row i goes to x = j, y = i.
            for (int i = 0; i < mapHeight; i++)
            {
                line = reader.ReadLine();
                // Every 128 rows the texture is applied and the coroutine yields 0.05 seconds so
                // progress shows while large maps load.
                if (i % 128 == 0)
                {
                    WaitingPanelScriptP2D.Instance.Show("Loading map...\n" + ((float)i / mapHeight * 100).ToString("f1") + "%",WaitingIcon.WIFI,true);
                    mapTexture.Apply();
                    yield return new WaitForSeconds(.05f);
                }
                for (int j = 0; j < mapWidth; j++)
                {
                    if (exponentMap)
                    {
                        // Saved maps hold each weight as the exponent of a power of two, digits
                        // then letters, as Weight2Char writes it, and walls as '@'.
                        float weight = line[j] == '@' ? GridCell.MaxValue : 1 << (char.IsDigit(line[j]) ? line[j] - '0' : line[j] - 'A' + 10);
                        gridMap.UpdateCell(j, i, weight, line[j]);
                        PaintBlock(j, i, line[j] == '@' ? Color.black : GetRed((int)weight), blockWidth, blockHeight);
                    }
                    else if (alnonexTypeMap)
                    {
                        if (line[j] == '@')
                        {
                            gridMap.UpdateCell(j, i, GridCell.MaxValue, line[j]);
                            PaintBlock(j, i, Color.black, blockWidth, blockHeight);
                        }
                        else
                        {
                            // In alnonex maps a digit gives the weight directly as its value,
                            // while the colour is chosen from 2 raised to that digit, so '3' gets
                            // weight 3 but the colour for 8.
                            gridMap.UpdateCell(j, i, line[j] - '0', line[j]);
                            PaintBlock(j, i, GetRed((int)Mathf.Pow(2,line[j] - '0')), blockWidth, blockHeight);
                        }
                    }
                    else if (!weightedMap)
                    {
                        // Uniform maps: '.' has weight 1, 'T' weight 4, and 'S', 'W' and any other
                        // character are impassable, each with its own colour.
                        switch (line[j])
                        {
                            case '.':
                                gridMap.UpdateCell(j, i, 1, line[j]);
                                PaintBlock(j, i, Color.white, blockWidth, blockHeight);
                                break;
                            case 'T':
                                gridMap.UpdateCell(j, i, 4f, line[j]);
                                PaintBlock(j, i, new Color(.4f, 1, .4f), blockWidth, blockHeight);
                                break;
                            case 'S':
                                gridMap.UpdateCell(j, i, GridCell.MaxValue, line[j]);
                                PaintBlock(j, i, new Color(.5f, .8f, 1), blockWidth, blockHeight);
                                break;
                            case 'W':
                                gridMap.UpdateCell(j, i, GridCell.MaxValue, line[j]);
                                PaintBlock(j, i, Color.blue, blockWidth, blockHeight);
                                break;
                            default:
                                gridMap.UpdateCell(j, i, GridCell.MaxValue, line[j]);
                                PaintBlock(j, i, Color.black, blockWidth, blockHeight);
                                break;
                        }
                    }
                    else
                    {
                        // Weighted maps give each letter a fixed weight: A, J, L and unknown
                        // characters 1; H, I, K, M and N 2; G 3; E 4; C and D 6; B 8; '@' is a
                        // wall.
                        switch (line[j])
                        {
                            case 'A':
                                gridMap.UpdateCell(j, i, 1, line[j]);
                                PaintBlock(j, i, Color.white, blockWidth, blockHeight);
                                break;
                            case 'B':
                                gridMap.UpdateCell(j, i, 8, line[j]);
                                PaintBlock(j, i, red8, blockWidth, blockHeight);
                                break;
                            case 'C':
                                gridMap.UpdateCell(j, i, 6, line[j]);
                                PaintBlock(j, i, red6, blockWidth, blockHeight);
                                break;
                            case 'D':
                                gridMap.UpdateCell(j, i, 6, line[j]);
                                PaintBlock(j, i, red5, blockWidth, blockHeight);
                                break;
                            case 'E':
                                gridMap.UpdateCell(j, i, 4f, line[j]);
                                PaintBlock(j, i, red4, blockWidth, blockHeight);
                                break;
                            case 'G':
                                gridMap.UpdateCell(j, i, 3f, line[j]);
                                PaintBlock(j, i, red3, blockWidth, blockHeight);
                                break;
                            case 'H':
                                gridMap.UpdateCell(j, i, 2f, line[j]);
                                PaintBlock(j, i, red2, blockWidth, blockHeight);
                                break;
                            case 'I':
                                gridMap.UpdateCell(j, i, 2f, line[j]);
                                PaintBlock(j, i, red1, blockWidth, blockHeight);
                                break;
                            case 'J':
                                gridMap.UpdateCell(j, i, 1, line[j]);
                                PaintBlock(j, i, Color.white, blockWidth, blockHeight);
                                break;
                            case 'K':
                                gridMap.UpdateCell(j, i, 2f, line[j]);
                                PaintBlock(j, i, red1, blockWidth, blockHeight);
                                break;
                            case 'L':
                                gridMap.UpdateCell(j, i, 1, line[j]);
                                PaintBlock(j, i, Color.white, blockWidth, blockHeight);
                                break;
                            case 'M':
                                gridMap.UpdateCell(j, i, 2f, line[j]);
                                PaintBlock(j, i, red1, blockWidth, blockHeight);
                                break;
                            case 'N':
                                gridMap.UpdateCell(j, i, 2f, line[j]);
                                PaintBlock(j, i, red1, blockWidth, blockHeight);
                                break;
                            case '@':
                                gridMap.UpdateCell(j, i, GridCell.MaxValue, line[j]);
                                PaintBlock(j, i, Color.black, blockWidth, blockHeight);
                                break;
                            default:
                                gridMap.UpdateCell(j, i, 1, line[j]);
                                PaintBlock(j, i, Color.white, blockWidth, blockHeight);
                                break;
                        }
                    }
                }
            }

            reader.Close();
        }

        // The cells were changed after ResetWorld cleared the flags, so they are cleared again to
        // be sure no table is built from the partly read map.
        SetAllPreprocessInvalid();

        mapTexture.Apply();
        mapImagePanel.SetActive(true);
        WaitingPanelScriptP2D.Instance.Hide();
        // Set last so StartBenchmark, which polls it, waits until every row is in place.
        isMapLoaded = true;
    }

    /// <summary>
    /// Only exact powers of two from 1 to 256 get their own colour: 1 is white and 8 is red3, while
    /// 3, 6 or 512 all fall to red9.
    /// </summary>
    private Color GetRed(int v)
    {
        switch (v)
        {
            case 1:
                return Color.white;
            case 2:
                return red1;
            case 4:
                return red2;
            case 8:
                return red3;
            case 16:
                return red4;
            case 32:
                return red5;
            case 64:
                return red6;
            case 128:
                return red7;
            case 256:
                return red8;
            default:
                return red9;
        }
    }

    /// <summary>
    /// Marks every method's tables as stale so CheckPreprocess rebuilds them for the current grid.
    /// The lazy forward store is dropped and a garbage collection is forced to release its memory
    /// at once.
    /// </summary>
    public void SetAllPreprocessInvalid()
    {
        LFWJPS.jp = null;
        System.GC.Collect();

        isPreprocessLBFWJPSValid = false;
        isPreprocessLFWJPSValid = false;
        isPreprocessLWJPSValid = false;
        isPreprocessJPSValid = false;
        isPreprocessWJPSValid = false;
        isPreprocessFWJPSValid = false;
        isPreprocessJPS2014Valid = false;
    }

    #region Texture Methods
    /// <summary>
    /// Fills the pixels of one map cell. The block spans integer pixel columns from x * blockWidth
    /// up to (x + 1) * blockWidth, so with 20.48 pixels per cell, cell 1 covers pixels 20 to 39 and
    /// neighbouring blocks meet without gaps. Changes show only after mapTexture.Apply.
    /// </summary>
    void PaintBlock(int x, int y, Color color, float blockWidth, float blockHeight)
    {
        for (int mapX = (int)(x * blockWidth); mapX < (int)((x + 1) * blockWidth); mapX++)
        {
            for (int mapY = (int)(y * blockHeight); mapY < (int)((y + 1) * blockHeight); mapY++)
            {
                // Texture rows count from the bottom, so y is flipped: mapY = 0 is the top row.
                mapTexture.SetPixel(mapX, mapTextureSize - 1 - mapY, color);
            }
        }
    }

    /// <summary>
    /// The same block mapping as PaintBlock, written to the edge texture.
    /// </summary>
    void PaintBlockSobel(int x, int y, Color color, float blockWidth, float blockHeight)
    {
        for (int mapX = (int)(x * blockWidth); mapX < (int)((x + 1) * blockWidth); mapX++)
        {
            for (int mapY = (int)(y * blockHeight); mapY < (int)((y + 1) * blockHeight); mapY++)
            {
                sobelTexture.SetPixel(mapX, mapTextureSize - 1 - mapY, color);
            }
        }
    }
    /// <summary>
    /// Repaints the whole square world from the grid data and applies the texture once at the end.
    /// </summary>
    void DrawMap()
    {
        float blockWidth = mapTextureSize / (float)worldSize;
        float blockHeight = mapTextureSize / (float)worldSize;
        for (int y = 0; y < worldSize; y++)
        {
            for (int x = 0; x < worldSize; x++)
            {
                // Walls are black; other cells take the colour of their weight, white for 1.
                PaintBlock(x, y, gridMap.IsWalkable(x, y) ? GetRed((int)gridMap.GetCell(x, y).GetWeight()) : Color.black, blockWidth, blockHeight);
            }
        }
        mapTexture.Apply();
    }
    #endregion

    #region All Tests Methods
    /// <summary>
    /// Looks for the selected map's .scen file in Resources and ends with a message when it is
    /// missing. Otherwise it skips the header line, reads up to GetTestNumbers lines until an empty
    /// line or the end, and starts DoBenchmarkTest. Tab-separated fields 4 to 7 are read as start
    /// x, start y, goal x and goal y.
    /// </summary>
    private IEnumerator BenchmarkScenarios()
    {
        WaitingPanelScriptP2D.Instance.Show("Start Benchmark",WaitingIcon.WIFI , true);

        var scenarioName = mapNames[benchmarkMapIndex] + ".scen";

        if (!File.Exists(Application.dataPath + "/Resources/" + scenarioName))
        {
            ConsoleScript.Instance.AddLine("This map hasn't any scenario");
            WaitingPanelScriptP2D.Instance.Hide();
            yield break;
        }

        WaitingPanelScriptP2D.Instance.UpdateText("Read scenarios");
        yield return new WaitForSeconds(.1f);

        var numberOfTest = GetTestNumbers();
        // Parse or read errors are logged and the panel hidden instead of the coroutine failing;
        // no yield is inside the try block.
        try
        {
            var scenarios = new List<((int,int), (int,int))>();
            using (StreamReader reader = new StreamReader(Application.dataPath + "/Resources/" + scenarioName))
            {
                // read first line
                reader.ReadLine();
                for (int i = 0; i < numberOfTest; i++)
                {
                    var line = reader.ReadLine();
                    if (string.IsNullOrEmpty(line))
                        break;

                    var words = line.Split('\t');
                    scenarios.Add(((int.Parse(words[4]), int.Parse(words[5])), (int.Parse(words[6]), int.Parse(words[7]))));
                }

                reader.Close();
            }

            ConsoleScript.Instance.AddLine("Start benchmark using "+ searchMethod + " Method");
            StartCoroutine(DoBenchmarkTest(scenarios));
        }
        catch (Exception e)
        {
            Debug.LogError(e.Message);
            WaitingPanelScriptP2D.Instance.Hide();
        }
    }

    

    /// <summary>
    /// Index 0 gives 1 scenario, 1 gives 10, 2 gives 100, and 3 or anything else 10000.
    /// </summary>
    private int GetTestNumbers()
    {
        int numberOfTest;
        switch (testNumberIndex)
        {
            case 0:
                numberOfTest = 1;
                break;
            case 1:
                numberOfTest = 10;
                break;
            case 2:
                numberOfTest = 100;
                break;
            case 3:
                numberOfTest = 10000;
                break;
            default:
                numberOfTest = 10000;
                break;
        }

        return numberOfTest;
    }

    public void TestRandomScenario()
    {
        string scenarioName = Application.dataPath + "/Resources/" + "Map1.map" + ".scen";
        List<((int,int), (int,int))> scenarios = new List<((int, int), (int, int))>();
        
        // The integer Random.Range excludes its upper bound, so the skip count is 0 to 249.
        int scenarioIndex = Random.Range(0, 250);
        using (StreamReader reader = new StreamReader(scenarioName))
        {
            reader.ReadLine();
            for (int i = 0; i < scenarioIndex; i++)
            {
                reader.ReadLine();
            }

            var words = reader.ReadLine().Split('\t');
            scenarios.Add(((int.Parse(words[4]), int.Parse(words[5])), (int.Parse(words[6]), int.Parse(words[7]))));

            reader.Close();
        }
        ConsoleScript.Instance.AddLine("Find Scenario " + scenarioIndex + " using " + searchMethod + " Method");
        StartCoroutine(DoBenchmarkTest(scenarios));
    }
    
    /// <summary>
    /// Each save replaces the previous savedMap.map, which ReadMapsFileNames lists on the next
    /// start.
    /// </summary>
    public void SaveButtonClick()
    {
        SaveMap(Application.dataPath + "/Resources/" + "savedMap" + ".map");
    }

    /// <summary>
    /// Writes the grid in the exponent format that ReadSelectedMapFromFile reads back. Each row has
    /// one character per cell: '@' for an impassable cell, otherwise Weight2Char of the weight. A
    /// row with weights 1, 8 and a wall is written as "03@".
    /// </summary>
    public void SaveMap(string path)
    {
        WaitingPanelScriptP2D.Instance.Show();
        using (StreamWriter writer = new StreamWriter(path))
        {
            // The header says exponent, so reloading a saved map decodes the weights written below.
            writer.WriteLine("type " + "exponent");
            writer.WriteLine("height " + mapHeight);
            writer.WriteLine("width " + mapWidth);
            writer.WriteLine("map");

            for (int i = 0; i < mapHeight; i++)
            {
                string row = "";
                for (int j = 0; j < mapWidth; j++)
                {
                    if (gridMap.GetCell(j,i).GetWeight() == GridCell.MaxValue)
                    {
                        row += "@";
                    }
                    else
                    {
                        row += Weight2Char((int)gridMap.GetCell(j, i).GetWeight());
                    }
                }

                writer.WriteLine(row);
            }
        }
        WaitingPanelScriptP2D.Instance.Hide();
    }

    /// <summary>
    /// Only exact powers of two from 1 to 2097152 have a character; any other weight, such as 3 or
    /// 6 from a weighted map, takes the character of the power of two below it, so a weight under
    /// GridCell.MaxValue stays passable.
    /// </summary>
    private char Weight2Char(int weight)
    {
        // Exact powers of two map to their exponent, 0 to 9 then 'A' for 1024 up to 'L' for
        // 2097152.
        switch (weight)
        {
            case 1:
                return '0';
            case 2:
                return '1';
            case 4:
                return '2';
            case 8:
                return '3';
            case 16:
                return '4';
            case 32:
                return '5';
            case 64:
                return '6';
            case 128:
                return '7';
            case 256:
                return '8';
            case 512:
                return '9';
            case 1024:
                return 'A';
            case 2048:
                return 'B';
            case 4096:
                return 'C';
            case 8192:
                return 'D';
            case 16384:
                return 'E';
            case 32768:
                return 'F';
            case 65536:
                return 'G';
            case 131072:
                return 'H';
            case 262144:
                return 'I';
            case 524288:
                return 'J';
            case 1048576:
                return 'K';
            case 2097152:
                return 'L';
            default:
                // The exponent is the base-2 logarithm truncated and clamped to 0..21: 100 gives
                // 6.64, so 64 and '6', while anything above 2097152 gives 'L'.
                return Weight2Char(1 << Math.Min(21, Math.Max(0, (int)Math.Log(weight, 2))));
        }
    }

    /// <summary>
    /// Lists every .map file in Resources and appends their names to the dropdown in the same order
    /// as mapNames.
    /// </summary>
    private void ReadMapsFileNames()
    {
        var directory = new DirectoryInfo(Application.dataPath + "/Resources/");
        FileInfo[] mapfiles = directory.GetFiles("*.map");
        mapNames = new List<string>();
        foreach (var file in mapfiles)
        {
            mapNames.Add(file.Name);
            Debug.Log(file.Name);
        }

        savedMapDropDown.AddOptions(mapNames);
    }

    /// <summary>
    /// Shows the Guards subfolder the generator writes under the chosen folder.
    /// </summary>
    public void OnAddressChange()
    {
        guardDatasetAddress.text = weightlessDatasetAddress.text + "/Guards/";
    }

    /// <summary>
    /// Generates guard maps for every .map file in the chosen folder. Guard placement only runs
    /// when weightedTerrain is true, so it is set first. Terrain data is read again from that
    /// folder's metadata, replacing same-character entries.
    /// </summary>
    public void GenerateGurdDatabase()
    {
        weightedTerrain = true;

        var folderName = weightlessDatasetAddress.text;

        var directory = new DirectoryInfo(folderName);
        var mapFiles = directory.GetFiles("*.map");

        // Create folders
        Directory.CreateDirectory(folderName + "/Guards/");
        ReadTerrainData(folderName);
        StartCoroutine(GenerateMapsWithGuards(folderName, mapFiles));
    }

    /// <summary>
    /// Reads the terrain table with one tab-separated line per terrain after a header: character,
    /// weight, FOV multiplier, and an optional HTML colour. Without a colour field, weights below
    /// GridCell.MaxValue are white and others black; a colour that fails to parse prints an error.
    /// Entries are indexed by character code, and characters never listed stay null.
    /// </summary>
    private void ReadTerrainData(string path)
    {
        // '~' is set before the file is read, so a metadata line for '~' replaces this default.
        terrainData['~'] = new TerrainData() { color = Color.black, weight = GridCell.MaxValue, FOVMultiplyer = 1.0F };

        using (var reader = new StreamReader(path + "/Metadata/Metadata.txt"))
        {
            //Removing first line
            reader.ReadLine();

            while (!reader.EndOfStream)
            {
                var line = reader.ReadLine();
                var data = line.Split('\t');

                var color = Color.black;
                if (data.Length < 4)
                {
                    color = (int.Parse(data[1]) < GridCell.MaxValue) ? Color.white : Color.black;
                }
                else if (!ColorUtility.TryParseHtmlString(data[3], out color))
                {
                    ConsoleScript.Instance.AddLine("ERROR: Failed to read color from " + data[3]);
                }


                // char.Parse needs exactly one character in the first field, and the table has 256
                // slots, so a character code above 255 throws.
                terrainData[char.Parse(data[0])] = new TerrainData()
                {
                    weight = int.Parse(data[1]),
                    FOVMultiplyer = float.Parse(data[2]),
                    color = color,
                };
            }
        }
    }

    /// <summary>
    /// For each map file it reads the map through the terrain table, keeps its scenario text and
    /// derives the field of view. For each guard count it places guards, repaints, and writes a
    /// PNG, an exponent map, an edge PNG, a scenario file and an extra data file into the map's
    /// Guards folder. Dataset mode is on throughout so the visibility searches skip OnSearchDone's
    /// output.
    /// </summary>
    private IEnumerator GenerateMapsWithGuards(string folderName, FileInfo[] info)
    {
        WaitingPanelScriptP2D.Instance.Show("Reading Maps",WaitingIcon.WIFI,true);
        isGenerateDatabaseMode = true;
        foreach (var file in info)
        {
            // The part before the first dot names the output folder, so "arena.map" writes into
            // Guards/arena.
            var mapName = file.Name.Split(new[] { '.' })[0];
            Directory.CreateDirectory(folderName + "/Guards/" + mapName);
            ReadMapFromFile(folderName + "/" + file.Name);
            ReadMapScenFromFile(folderName + "/Scen/" + file.Name + ".scen");
            // A map whose shorter side is 256 gets 256 / 32 = 8 cells of sight; any map under 160
            // cells on its shorter side gets the minimum of 4.
            CalculateFOV();
            // Generate a Guard map here
            int[] guardsNumbers = new[] { 0, 64, 128, 256, 512, 1024 };
            var oldMapName = file.Name;
            for (int guardNumber = 0; guardNumber < guardsNumbers.Length; guardNumber++)
            {
                // With field of view 8 and 64 guards, "arena" becomes "arena_8_64".
                var nextMapName = $"{mapName}_{SoldierFieldOfView}_{guardsNumbers[guardNumber]}";

                WaitingPanelScriptP2D.Instance.Show($"Generating {nextMapName} map with {guardsNumbers[guardNumber]} Guards", WaitingIcon.WIFI, true);
                
                // Yielding lets the progress panel repaint before the slow placement begins.
                yield return new WaitForSeconds(.1f);
                numberOfSoldiers = guardsNumbers[guardNumber];
                // ResetSoldierOverMap first resets the walkable weights, so each guard count
                // starts again from the base weights.
                ResetSoldierOverMap(false);
                DrawTexture();

                byte[] bytes = mapTexture.EncodeToPNG();
                File.WriteAllBytes(folderName + "/Guards/" + mapName + "/" + nextMapName + ".png", bytes);
                SaveMap(folderName + "/Guards/" + mapName + "/" + nextMapName + ".map");
                CalculateSobelEdges();

                // Write edges PNG image
                bytes = sobelTexture.EncodeToPNG();
                File.WriteAllBytes(folderName + "/Guards/" + mapName + "/" + nextMapName + "_Edges.png", bytes);

                // Write Scen file again with new map
                var newScen = scenarios.Replace(oldMapName, nextMapName + ".map");
                File.WriteAllText(folderName + "/Guards/" + mapName + "/" + nextMapName + ".map.scen", newScen);

                // Write extra data for the map
                var extraData = $"{nextMapName}";
                extraData += $"\nWCF\t {SJD}";

                File.WriteAllText(folderName + "/Guards/" + mapName + "/" + nextMapName + "_ExtraData.txt", extraData);

            }
        }

        isGenerateDatabaseMode = false;
        WaitingPanelScriptP2D.Instance.Hide();
    }

    /// <summary>
    /// Reads the terrain table from a fixed folder on disk before updating the guard maps stored
    /// there.
    /// </summary>
    public void UpdateGuardsMapsWCF()
    {
        ReadTerrainData("E:\\WeightlessMaps");
        StartCoroutine(UpdateGuardsMapWCF());
    }

    /// <summary>
    /// Walks each subfolder of a fixed dataset folder and, for each guard map in it, reloads the
    /// map, recomputes the edge values and rewrites that map's extra data file; no images or maps
    /// are written.
    /// </summary>
    private IEnumerator UpdateGuardsMapWCF()
    {

        WaitingPanelScriptP2D.Instance.Show("Reading Maps", WaitingIcon.WIFI, true);
        isGenerateDatabaseMode = true;

        string[] subdirs = Directory.GetDirectories("E:\\WeightlessMaps\\Starcraft");

        foreach (var subdir in subdirs)
        {
            var directory = new DirectoryInfo(subdir);
            var guardMapFiles = directory.GetFiles("*.map");
            foreach (var file in guardMapFiles)
            {
                ReadGuardMapFromFile(directory.FullName + "\\" + file.Name);
                WaitingPanelScriptP2D.Instance.Show($"Updating {file.Name} ", WaitingIcon.WIFI, true);
                yield return new WaitForSeconds(.1f);
                CalculateSobelEdges();

                var extraData = $"{file.Name.Split(new[] { '.' })[0]}";
                extraData += $"\nWCF\t {SJD}";

                File.WriteAllText(directory.FullName + "\\" + file.Name.Split(new[] { '.' })[0] + "_ExtraData.txt", extraData);

            }
        }

        isGenerateDatabaseMode = false;
        WaitingPanelScriptP2D.Instance.Hide();
    }

    /// <summary>
    /// Only logs the part before the first dot of each matching result file name in a fixed folder;
    /// no file is changed.
    /// </summary>
    public void RemoveExtraData()
    {
        var directory = new DirectoryInfo("E:\\Result");
        var resultFiles = directory.GetFiles("*.map.map.scen.csv");
        foreach (var file in resultFiles)
        {
            Debug.Log(file.Name.Split(new[] { '.' })[0]);
        }
    }
    /// <summary>
    /// Runs a Sobel filter over the weights of every passable cell that is not on the outer ring,
    /// so the filter's neighbours are always inside the grid. WCF is the share of those cells with
    /// a neighbour of another weight, SJD the mean filter value; walls and ring cells stay 0. The
    /// values are painted as grey into sobelTexture. With no such cells both ratios come out NaN,
    /// since the division is in float.
    /// </summary>
    private void CalculateSobelEdges()
    {
        float pixelCount = 0;
        int numberOfEdges = 0;
        float sobelSum = 0;
        sobelMap = new float[worldSize, worldSize];
        for (short i = 1; i < worldSize - 1; i++)
        {
            for (short j = 1; j < worldSize - 1; j++)
            {
                if (gridMap.GetCell(j,i).GetWeight() != GridCell.MaxValue)
                {
                    pixelCount++;
                    sobelMap[j,i] = CalculateSobelFilter(j, i);
                    sobelSum += sobelMap[j, i];
                    if (HasNeighborWithOtherWeight(j,i))
                        numberOfEdges++;
                }
            }
        }

        WCF = numberOfEdges / pixelCount;
        SJD = sobelSum / pixelCount;

        // Painting spans the file's width and height, while sobelMap is sized by worldSize.
        float blockWidth = mapTextureSize / (float)mapWidth;
        float blockHeight = mapTextureSize / (float)mapHeight;
        for (int y = 0; y < mapHeight; y++)
        {
            for (int x = 0; x < mapWidth; x++)
            {
                    PaintBlockSobel(x, y, new Color(sobelMap[x,y], sobelMap[x, y], sobelMap[x, y]), blockWidth, blockHeight);
            }
        }
        sobelTexture.Apply();
    }

    /// <summary>
    /// Checks all eight neighbours, walls included, so a cell beside a wall always counts as an
    /// edge.
    /// </summary>
    private bool HasNeighborWithOtherWeight(int x, int y)
    {
        var cellWeight = gridMap.GetCell(x, y).GetWeight();
        
        if (gridMap.GetCell(x - 1, y - 1).GetWeight() != cellWeight ||
            gridMap.GetCell(x - 1, y).GetWeight() != cellWeight ||
            gridMap.GetCell(x - 1, y + 1).GetWeight() != cellWeight ||
            gridMap.GetCell(x, y - 1).GetWeight() != cellWeight ||
            gridMap.GetCell(x, y + 1).GetWeight() != cellWeight ||
            gridMap.GetCell(x + 1, y - 1).GetWeight() != cellWeight ||
            gridMap.GetCell(x + 1, y).GetWeight() != cellWeight ||
            gridMap.GetCell(x + 1, y + 1).GetWeight() != cellWeight)
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// Gx is the left column minus the right, Gy the row above minus the row below, centre cells
    /// weighted 2. A flat area gives 0; otherwise the result is 1 - 0.01 * log2 of the magnitude,
    /// floored at 0.3. Left weights 1 and right weights 3 with equal rows give Gx = -8 and Gy = 0,
    /// so log2 8 = 3 and 0.97.
    /// </summary>
    private float CalculateSobelFilter(int x, int y)
    {
        float Gx = 0;
        Gx += gridMap.GetCell(x - 1, y - 1).GetWeight();
        Gx += gridMap.GetCell(x - 1, y).GetWeight() * 2;
        Gx += gridMap.GetCell(x - 1, y + 1).GetWeight();
        Gx -= gridMap.GetCell(x + 1, y - 1).GetWeight();
        Gx -= gridMap.GetCell(x + 1, y).GetWeight() * 2;
        Gx -= gridMap.GetCell(x + 1, y + 1).GetWeight();

        float Gy = 0;
        Gy += gridMap.GetCell(x - 1, y - 1).GetWeight();
        Gy += gridMap.GetCell(x, y - 1).GetWeight() * 2;
        Gy += gridMap.GetCell(x + 1, y - 1).GetWeight();
        Gy -= gridMap.GetCell(x - 1, y + 1).GetWeight();
        Gy -= gridMap.GetCell(x, y + 1).GetWeight() * 2;
        Gy -= gridMap.GetCell(x + 1, y + 1).GetWeight();

        float G = Mathf.Sqrt(Gx * Gx + Gy * Gy);

        // Returning early avoids the logarithm of zero for uniform neighbourhoods.
        if (G == 0)
            return 0;

        float logResult = Mathf.Log(G,2);
        return Mathf.Max(.3f, 1f - .01f * logResult);
    }

    /// <summary>
    /// One thirty-second of the shorter side, never below 4.
    /// </summary>
    private void CalculateFOV()
    {
        var minSize = Mathf.Min(mapWidth, mapHeight);
        SoldierFieldOfView = Mathf.Max(4, Mathf.FloorToInt((float)minSize / 32));
    }

    /// <summary>
    /// The whole file is kept as text so each guard map's copy only needs the map name replaced.
    /// </summary>
    private void ReadMapScenFromFile(string path)
    {
        using (StreamReader reader = new StreamReader(path))
        {
            scenarios = reader.ReadToEnd();
        }
    }

    /// <summary>
    /// Reads a plain map for dataset generation without painting or yielding. Only headers naming
    /// uniform or octile maps are accepted; the other types throw at the first cell. Each
    /// character's weight comes from the terrain table, so a character with no table entry fails on
    /// the null entry.
    /// </summary>
    private void ReadMapFromFile(string path)
    {
        weightedMap = false;
        alnonexTypeMap = false;

        using (StreamReader reader = new StreamReader(path))
        {
            // read first line as header
            string line = reader.ReadLine();
            if (line.Contains("alnonex"))
            {
                alnonexTypeMap = true;
            }
            else if (!line.Contains("uniform") && !line.Contains("octile"))
            {

                weightedMap = true;
            }

            mapHeight = int.Parse(reader.ReadLine().Split(' ')[1]);
            mapWidth = int.Parse(reader.ReadLine().Split(' ')[1]);
            float blockWidth = mapTextureSize / (float)mapWidth;
            float blockHeight = mapTextureSize / (float)mapHeight;
            reader.ReadLine();

            worldSize = (short)Math.Max(mapWidth, mapHeight);

            // first create a world regardless of we are in test mode and need to show path or not
            ResetWorld(true);
            

            for (int i = 0; i < mapHeight; i++)
            {
                line = reader.ReadLine();
      
                for (int j = 0; j < mapWidth; j++)
                {
                    if (alnonexTypeMap)
                    {

                        throw new Exception("AlnonexType???");

                    }
                    else if (!weightedMap)
                    {
                        gridMap.UpdateCell(j, i, terrainData[line[j]].weight, line[j]);
                    }
                    else
                    {
                        throw new Exception("WeightedMap???");
                    }
                }
            }

            reader.Close();
        }
        isMapLoaded = true;
    }

    /// <summary>
    /// Reads a generated guard map. The type line is ignored and every character is looked up in
    /// the terrain table, so the metadata must define each digit, letter and '@' the file holds; an
    /// unknown character is logged and throws.
    /// </summary>
    private void ReadGuardMapFromFile(string path)
    {
        using (StreamReader reader = new StreamReader(path))
        {
            reader.ReadLine();
            mapHeight = int.Parse(reader.ReadLine().Split(' ')[1]);
            mapWidth = int.Parse(reader.ReadLine().Split(' ')[1]);
            float blockWidth = mapTextureSize / (float)mapWidth;
            float blockHeight = mapTextureSize / (float)mapHeight;
            reader.ReadLine();

            worldSize = (short)Math.Max(mapWidth, mapHeight);

            // first create a world regardless of we are in test mode and need to show path or not
            ResetWorld(true);

            for (int i = 0; i < mapHeight; i++)
            {
                var line = reader.ReadLine();

                for (int j = 0; j < mapWidth; j++)
                {
                    if (terrainData[line[j]] != null)
                    {
                        gridMap.UpdateCell(j, i, terrainData[line[j]].weight, line[j]);
                    }
                    else
                    {
                        Debug.Log($"TerrainData for '{line[j]}' is NULL");
                        throw new Exception($"TerrainData for '{line[j]}' is NULL");
                    }
                }
            }

            reader.Close();
        }
        isMapLoaded = true;
    }

    /// <summary>
    /// Repaints the whole map from the grid: cells still at their terrain's default weight take the
    /// terrain colour, and raised cells take GetRed of their weight, so a weight-1 terrain doubled
    /// to 2 shows as red1.
    /// </summary>
    public void DrawTexture()
    {
        float blockWidth = mapTextureSize / (float)mapWidth;
        float blockHeight = mapTextureSize / (float)mapHeight;

        for (int i = 0; i < mapHeight; i++)
        {
            for (int j = 0; j < mapWidth; j++)
            {
                if (gridMap.GetCell(j,i).GetWeight() == terrainData[gridMap.GetCell(j, i).GetChar()].weight)
                {
                    PaintBlock(j, i, terrainData[gridMap.GetCell(j,i).GetChar()].color, blockWidth, blockHeight);
                }
                else
                {
                    PaintBlock(j, i, GetRed((int)gridMap.GetCell(j,i).GetWeight()), blockWidth, blockHeight);
                }
            }
        }

        mapTexture.Apply();
    }

    public void RecalculateWCF()
    {
        
    }

    #endregion
    #endregion
}

/*
 * Drives one grid cell's UI. Its Image color shows the cell type, weight, search overlay colors or
 * a jump-point count, and its Text can show search scores or that count. Pointer input forwards
 * the cell to GridWorldManager, which changes its type. ResetColor and HideJPColor recompute the
 * color from cellType.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GridCellScript : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IMoveHandler, IPointerEnterHandler
{
    [SerializeField]
    private Image myImage;
    [SerializeField]
    private Image soldierImage;
    [SerializeField]
    private Text myText;

    private static Color wallColor = new Color(0.1f, 0.1f, 0.1f);
    private static Color openListColor = new Color(1.0f, 1.0f, 0f);
    private static Color CloseListColor = new Color(0.5f, 0.5f, 0f);
    private static Color currentNodeColor = new Color(0.02f, 0.68f, 0.9f);
    private static Color parentNodeColor = new Color(0.01f, 0.4f, 0.5f);

    public (short, short) position;


    public CellType cellType { get; private set; }
    /// <summary>
    /// Count shown by ShowJPColor; 0 means no overlay.
    /// </summary>
    public int jumpPointNumber = 0;



    // Start is called before the first frame update
    void Start()
    {
    }

    /// <summary>
    /// Position must be set before ChangeType, because a Way cell looks up its weight by position.
    /// </summary>
    public void SetType((short, short) pos,CellType type)
    {
        position = pos;
        ChangeType(type);
    }

    public void ChangeType(CellType type)
    {
        cellType = type;
        switch (cellType)
        {
            case CellType.Start:
                myImage.color = Color.green;
                break;
            case CellType.Way:
                float w = GridWorldManager.Instance.gridMap.GetCell(position.Item1, position.Item2).GetWeight();
                float lightness = 0;
                // Weight 1 gives white (lightness 1) and weight 8 or more gives pure red. For
                // example, weight 4.5 gives lightness 0.5.
                if (w < 8)
                {
                    lightness = (8f - w) / 7f;
                }
                myImage.color = new Color(1f, lightness, lightness);
                break;
            case CellType.Wall:
                myImage.color = wallColor;
                break;
            case CellType.Target:
                myImage.color = Color.red;
                break;
            default:
                break;
        }
    }

    public void ShowScoreOverCell()
    {
        myText.gameObject.SetActive(true);
        // PathUtil is queried at this position plus one on each axis.
        float g = PathUtil.GetGScore(position.Item1 + 1, position.Item2 + 1);
        float f = PathUtil.GetFScore(position.Item1 + 1, position.Item2 + 1);

        string gLine = "";
        string fLine = "";
        // An unreached cell's G or an F of -1 leaves that line of the label blank.
        if (g != PathUtil.ImpassableCost)
        {
            gLine = "G: " + g.ToString("F2");
        }
        if (f != -1f)
        {
            fLine = "F: " + f.ToString("F2");
        }
        myText.text = gLine + "\n" + fLine;
    }

    public void ShowJPColor()
    {
        if (jumpPointNumber == 0)
        {
            return;
        }
        // The natural log of the count sets the green tint: count 1 stays white, 20 gives 0.40 red
        // and blue, and 149 or more is pure green.
        float logCount = Mathf.Log(jumpPointNumber);
        float value = 0;
        if (logCount < 5)
        {
            value =  (5f - logCount ) / 5f;
        }
        myImage.color = new Color(value, 1f, value);
        myText.gameObject.SetActive(true);
        myText.text = jumpPointNumber.ToString();
    }

    public void HideJPColor()
    {
        myText.gameObject.SetActive(false);

        ResetColor();
    }

    public void ShowSoldier()
    {
        soldierImage.gameObject.SetActive(true);
    }

    public void HideSoldier()
    {
        soldierImage.gameObject.SetActive(false);
    }

    /// <summary>
    /// Reapplies the type color, dropping any color set by SetColor, SetPathColor or ShowJPColor.
    /// </summary>
    public void ResetColor()
    {
        ChangeType(cellType);
    }

    public void SetColor(ColorType type)
    {
        switch (type)
        {
            case ColorType.CurrentNode:
                myImage.color = currentNodeColor;
                break;
            case ColorType.ParentNode:
                myImage.color = parentNodeColor;
                break;
            case ColorType.OpenList:
                myImage.color = openListColor;
                break;
            case ColorType.CloseList:
                myImage.color = CloseListColor;
                break;
        }
    }

    public void OnClick()
    {
        GridWorldManager.Instance.ChangeCell2SelectedType(this);
    }

    public void OnPointerEnter()
    {
        GridWorldManager.Instance.ShowCellInfo(this);
    }

    public void SetPathColor(Color color)
    {
        myImage.color = color;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        GridWorldManager.Instance.ChangeCell2SelectedType(this);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
    }

    public void OnMove(AxisEventData eventData)
    {
    }

    /// <summary>
    /// Only entries with the left button held change the cell, so pressing and dragging paints
    /// every cell crossed.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (Input.GetMouseButton(0))
        {
            GridWorldManager.Instance.ChangeCell2SelectedType(this);
        }
    }
}

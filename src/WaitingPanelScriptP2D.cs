using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The panel shown while the program is busy: a message and, when asked, one of the waiting icons.
/// </summary>
public class WaitingPanelScriptP2D : Singleton<WaitingPanelScriptP2D>
{
    [SerializeField]
    private Text messageText;

    /// <summary>
    /// One icon for each WaitingIcon, in its order.
    /// </summary>
    [SerializeField]
    private GameObject[] icons;

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Show(string message, WaitingIcon icon, bool showIcon)
    {
        UpdateText(message);
        for (int i = 0; i < icons.Length; i++)
        {
            icons[i].SetActive(showIcon && i == (int)icon);
        }
        Show();
    }

    public void UpdateText(string message)
    {
        messageText.text = message;
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}

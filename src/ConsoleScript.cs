/*
 * Keeps a rolling log of at most Lines strings and, after each addition, rewrites the bound Text
 * with them oldest first, each followed by a newline.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ConsoleScript : Singleton<ConsoleScript>
{
    [SerializeField]
    private Text text;

    public int Lines = 15;

    private List<string> history = new List<string>();

    public void AddLine(string text)
    {
        history.Add(text);

        if (history.Count > Lines)
        {
            history.RemoveAt(0);
        }

        RedrawText();
    }

    private void RedrawText()
    {
        string output = "";
        for (int i = 0; i < history.Count; i++)
        {
            output = output + history[i] + "\n";
        }

        text.text = output;
    }
}

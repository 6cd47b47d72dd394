using System.Globalization;
using System.Text.RegularExpressions;

/// <summary>
/// Runs the player's commands on a scene and reads its console report.
/// </summary>
public static class Commands
{
    public static string Run(Scene scene, params string[] commands)
    {
        string output = "";
        foreach (string command in commands)
        {
            output += string.Join("\n", scene.Execute(command)) + "\n";
        }
        return output;
    }

    /// <summary>
    /// The path length of the last search report in the output.
    /// </summary>
    public static float PathLength(string output)
    {
        MatchCollection lengths = Regex.Matches(output, @"Path Length  : ([0-9.E+-]+)");
        return float.Parse(lengths[lengths.Count - 1].Groups[1].Value, CultureInfo.InvariantCulture);
    }
}

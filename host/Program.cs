// The start: builds the scene, then hands each line of standard input to it as the player's
// command and prints what changed on screen.
using System;

public static class Program
{
    public static void Main()
    {
        using (var scene = new Scene())
        {
            foreach (string change in scene.ChangedTexts())
            {
                Console.WriteLine(change);
            }

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                foreach (string change in scene.Execute(line))
                {
                    Console.WriteLine(change);
                }
            }
        }
    }
}

// Stand-in for Unity's Input: the mouse buttons that the host presses and releases.
namespace UnityEngine
{
    public static class Input
    {
        private static readonly bool[] buttons = new bool[3];

        public static bool GetMouseButton(int button)
        {
            return buttons[button];
        }

        /// <summary>
        /// Not Unity's: the host holds or releases a button as the player's mouse does.
        /// </summary>
        public static void SetMouseButton(int button, bool held)
        {
            buttons[button] = held;
        }
    }
}

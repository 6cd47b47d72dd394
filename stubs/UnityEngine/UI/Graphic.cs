// Stand-in for Unity UI's Graphic: a coloured element of the screen.
namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;

        /// <summary>
        /// Unity marks the element to be drawn again; nothing is drawn in this stand-in.
        /// </summary>
        public void SetAllDirty()
        {
        }
    }
}

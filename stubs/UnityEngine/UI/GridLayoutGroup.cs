// Stand-in for Unity UI's GridLayoutGroup: the size of each cell it lays out.
namespace UnityEngine.UI
{
    public class GridLayoutGroup : MonoBehaviour
    {
        public Vector2 cellSize { get; set; }
    }
}

// Stand-in for Unity UI's Button: the Image that shows it.
namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        public Image image { get; set; }
    }
}

// Stand-in for the UI Extensions' UILineRenderer: the points of the line it draws.
namespace UnityEngine.UI.Extensions
{
    public class UILineRenderer : Graphic
    {
        public Vector2[] Points { get; set; } = new Vector2[0];
    }
}

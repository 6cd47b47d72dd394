// Stand-in for Unity UI's Image and RawImage.
namespace UnityEngine.UI
{
    public class Image : Graphic
    {
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }
}

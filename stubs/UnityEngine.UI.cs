// Stand-in for Unity's UI package (UnityEngine.UI): the canvas helpers and the graphics the
// plug-in draws with. They hold their settings; drawing is the renderer's.
namespace UnityEngine.UI
{
    public class CanvasScaler : Behaviour { }

    public class GraphicRaycaster : Behaviour { }

    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Image : Graphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }

        public Sprite sprite { get; set; }
        public Type type { get; set; }
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public TextAnchor alignment { get; set; }
    }
}

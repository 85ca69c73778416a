// Stand-in of the Unity UI Extensions plug-in (UIPolygon), for running the game's scripts without Unity.
namespace UnityEngine.UI.Extensions
{
    /// <summary>A polygon graphic: holds the distance of each vertex from the centre; nothing is drawn.</summary>
    public class UIPolygon : MaskableGraphic
    {
        public float[] VerticesDistances = new float[0];
    }
}

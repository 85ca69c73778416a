// Stand-in of the Unity UI Extensions plug-in (UIPolygon), for running the game's scripts without Unity.
namespace UnityEngine.UI.Extensions
{
    /// <summary>A polygon graphic: holds the distance of each vertex from the centre; nothing is drawn.</summary>
    public class UIPolygon : MaskableGraphic
    {
        // Set up in the scene, which is not written: the game's one polygon has four sides and a
        // closing vertex, so five distances.
        public float[] VerticesDistances = new float[5];
    }
}

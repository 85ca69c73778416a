using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A straight line on the UI, such as a road between two cities on the map; it holds its points,
/// and changing them marks the graphic for redrawing.
/// </summary>
public class UILineRenderer : MaskableGraphic
{
    public Vector2[] Points = new Vector2[0];

    public void MakeSingleLine(Vector3 start, Vector3 end)
    {
        Points = new Vector2[] { start, end };
        SetVerticesDirty();
    }
}

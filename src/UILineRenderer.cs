using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A straight line on the UI, such as a road between two cities on the map; setting its ends marks
/// the graphic for redrawing.
/// </summary>
public class UILineRenderer : MaskableGraphic
{
    public void MakeSingleLine(Vector3 start, Vector3 end)
    {
        SetVerticesDirty();
    }
}

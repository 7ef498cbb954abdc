// Stand-in for the Procedural UI Image plug-in: ProceduralImage (an Image with rounded corners) and
// its FreeModifier (one radius per corner); they hold their values and draw nothing.
using UnityEngine;

namespace UnityEngine.UI.ProceduralImage
{
    /// <summary>
    /// An Image drawn with rounded corners by the plug-in; here a plain Image.
    /// </summary>
    public class ProceduralImage : Image
    {
    }
}

/// <summary>
/// The plug-in's modifier that gives each corner its own radius (x, y, z, w).
/// </summary>
public class FreeModifier : MonoBehaviour
{
    [SerializeField]
    private Vector4 _radius;

    public Vector4 Radius
    {
        get { return _radius; }
        set { _radius = value; }
    }
}

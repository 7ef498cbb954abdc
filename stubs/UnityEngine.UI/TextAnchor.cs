// Stand-in for UnityEngine.TextAnchor: where a text sits in its rect (the values the game uses,
// with Unity's numbers).
namespace UnityEngine
{
    /// <summary>The corner, edge or centre of its rect that a text is aligned to.</summary>
    public enum TextAnchor
    {
        UpperLeft = 0,
        MiddleCenter = 4,
        LowerCenter = 7
    }
}

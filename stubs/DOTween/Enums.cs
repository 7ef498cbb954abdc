// Stand-in for DOTween (DG.Tweening): the Ease and LoopType enums, with only the values the game
// names plus Linear and DOTween's default OutQuad. The numbers are DOTween's, so that serialized
// data holding an ease as a number reads the same.
namespace DG.Tweening
{
    /// <summary>
    /// The easing curve a tween follows from its start to its end value.
    /// </summary>
    public enum Ease
    {
        Linear = 1,
        InSine = 2,
        OutSine = 3,
        InOutSine = 4,
        OutQuad = 6,
        InOutQuad = 7,
        OutQuint = 15,
        InOutBounce = 31
    }

    /// <summary>
    /// How a looping tween starts its next loop: from the start again, or back the way it came.
    /// </summary>
    public enum LoopType
    {
        Restart = 0,
        Yoyo = 1
    }
}

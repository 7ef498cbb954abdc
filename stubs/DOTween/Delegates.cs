// Stand-in for DOTween (DG.Tweening): the callback delegate and the getter/setter delegates that
// DOTween.To takes.
namespace DG.Tweening
{
    /// <summary>
    /// A tween callback (OnStart, OnStepComplete, OnComplete, OnKill).
    /// </summary>
    public delegate void TweenCallback();
}

namespace DG.Tweening.Core
{
    /// <summary>
    /// Reads the current value of what a generic tween animates.
    /// </summary>
    public delegate T DOGetter<out T>();

    /// <summary>
    /// Writes a new value to what a generic tween animates.
    /// </summary>
    public delegate void DOSetter<in T>(T pNewValue);
}

// Stand-in for Unity namespaces that the game imports without using anything from them: a
// namespace exists in a referenced assembly only through a type in it.
namespace UnityEngine.Assertions
{
    internal static class AssertionsNamespace
    {
    }
}

namespace UnityEngine.Playables
{
    internal static class PlayablesNamespace
    {
    }
}

// Stand-in for the Vectrosity line-drawing library: the game imports the namespace and uses
// nothing from it, so the namespace only has to exist. An internal type is enough for a
// `using Vectrosity;` in another assembly to compile.
namespace Vectrosity
{
    /// <summary>Holds the Vectrosity namespace in the stand-in assembly; nothing uses it.</summary>
    internal static class VectrosityNamespace
    {
    }
}

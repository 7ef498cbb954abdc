// Part of the stand-in for Anti-Cheat Toolkit's obscured types: the random keys they XOR values with.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    /// <summary>Hands out random keys; thread-safe, keeps no state of its own.</summary>
    internal static class ObscuredKey
    {
        internal static int NextInt()
        {
            return Random.Shared.Next(int.MinValue, int.MaxValue);
        }

        internal static long NextLong()
        {
            return Random.Shared.NextInt64(long.MinValue, long.MaxValue);
        }
    }
}

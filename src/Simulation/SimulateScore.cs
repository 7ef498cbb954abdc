/*
 * Keeps a coin balance that can rise and fall, plus a Capital total that only grows, and turns
 * Capital into a fractional crown score. AddCoins clamps through NumberFormat.ClampToMax and adds
 * a positive amount to both totals. RemoveCoins lowers only Coins, so Capital keeps the sum of
 * positive additions.
 */
using Utils;

namespace Simulation
{
    public class SimulateScore
    {
        public SimulateScore()
        {
            Coins = 0;
            Capital = 0;
        }

        public double Coins { get; private set; }
        public double Capital { get; private set; }
        /// <summary>
        /// The whole part is the digit count of the rounded capital minus one, and the fraction is
        /// its first four digits or fewer over 10^count. Example: Capital 12345 gives "12345", 4
        /// crowns, 1234/10000, so 4.1234. Capital 7 gives 0 + 7/10 = 0.7.
        /// </summary>
        public float GetCrowns()
        {
            string strCapital = Capital.ToString("F0");
            int crownsCount = UnityEngine.Mathf.Max(strCapital.Length - 1, 0);
            int count = UnityEngine.Mathf.Min(4, strCapital.Length);
            string cutedCapital = strCapital.Substring(0, count);
            float prog = int.Parse(cutedCapital)/UnityEngine.Mathf.Pow(10, count);
            return crownsCount + prog;
        }

        public void AddCoins(double value)
        {
            value = NumberFormat.ClampToMax(value);
            Coins = NumberFormat.ClampToMax(Coins + value);
            // Only positive amounts count toward Capital, so a negative value lowers Coins and
            // leaves Capital unchanged.
            if (value > 0)
            {
                Capital = NumberFormat.ClampToMax(Capital + value);
            }
        }

        public void RemoveCoins(double value)
        {
            value = NumberFormat.ClampToMax(value);
            // No lower bound is applied here, so Coins goes below zero when value is larger than
            // the balance.
            Coins -= value;
        }
    }
}

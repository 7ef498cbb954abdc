// Stand-in for Anti-Cheat Toolkit's ObscuredDouble: a double whose bits are kept XOR-ed with a
// per-instance key.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    /// <summary>
    /// A double that is not kept in memory as is; it converts to and from double implicitly.
    /// The default value is 0.
    /// </summary>
    [Serializable]
    public struct ObscuredDouble
    {
        private long _key;
        private long _hidden;

        private ObscuredDouble(double value)
        {
            _key = ObscuredKey.NextLong();
            _hidden = BitConverter.DoubleToInt64Bits(value) ^ _key;
        }

        private double Value
        {
            get { return BitConverter.Int64BitsToDouble(_hidden ^ _key); }
        }

        public static implicit operator ObscuredDouble(double value)
        {
            return new ObscuredDouble(value);
        }

        public static implicit operator double(ObscuredDouble value)
        {
            return value.Value;
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        public override bool Equals(object obj)
        {
            return obj is ObscuredDouble other && other.Value.Equals(Value);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }
    }
}

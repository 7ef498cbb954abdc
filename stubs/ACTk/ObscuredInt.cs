// Stand-in for Anti-Cheat Toolkit's ObscuredInt: an int kept XOR-ed with a per-instance key.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    /// <summary>
    /// An int that is not kept in memory as is; it converts to and from int implicitly.
    /// The default value is 0.
    /// </summary>
    [Serializable]
    public struct ObscuredInt
    {
        private int _key;
        private int _hidden;

        private ObscuredInt(int value)
        {
            _key = ObscuredKey.NextInt();
            _hidden = value ^ _key;
        }

        private int Value
        {
            get { return _hidden ^ _key; }
        }

        public static implicit operator ObscuredInt(int value)
        {
            return new ObscuredInt(value);
        }

        public static implicit operator int(ObscuredInt value)
        {
            return value.Value;
        }

        public static ObscuredInt operator ++(ObscuredInt value)
        {
            return new ObscuredInt(value.Value + 1);
        }

        public string ToString(string format)
        {
            return Value.ToString(format);
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        public override bool Equals(object obj)
        {
            return obj is ObscuredInt other && other.Value == Value;
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }
    }
}

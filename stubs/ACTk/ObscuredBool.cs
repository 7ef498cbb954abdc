// Stand-in for Anti-Cheat Toolkit's ObscuredBool: a bool kept XOR-ed with a per-instance key.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    /// <summary>
    /// A bool that is not kept in memory as is; it converts to and from bool implicitly.
    /// The default value is false.
    /// </summary>
    [Serializable]
    public struct ObscuredBool
    {
        private int _key;
        private int _hidden;

        private ObscuredBool(bool value)
        {
            _key = ObscuredKey.NextInt();
            _hidden = (value ? 1 : 0) ^ _key;
        }

        private bool Value
        {
            get { return (_hidden ^ _key) != 0; }
        }

        public static implicit operator ObscuredBool(bool value)
        {
            return new ObscuredBool(value);
        }

        public static implicit operator bool(ObscuredBool value)
        {
            return value.Value;
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        public override bool Equals(object obj)
        {
            return obj is ObscuredBool other && other.Value == Value;
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }
    }
}

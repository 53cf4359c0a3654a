// Stand-in for the CodeStage Anti-Cheat Toolkit's ObscuredInt / ObscuredUInt (asset-store package):
// the value types the game stores levels in. Here the value is kept as it is; the conversions are
// only the int / uint ones the callers use.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    public struct ObscuredInt : IEquatable<ObscuredInt>, IFormattable
    {
        int m_Value;

        ObscuredInt(int value) { m_Value = value; }

        public static implicit operator ObscuredInt(int value) { return new ObscuredInt(value); }
        public static implicit operator int(ObscuredInt value) { return value.m_Value; }

        public bool Equals(ObscuredInt other) { return m_Value == other.m_Value; }
        public override bool Equals(object obj) { return obj is ObscuredInt && Equals((ObscuredInt)obj); }
        public override int GetHashCode() { return m_Value.GetHashCode(); }
        public override string ToString() { return m_Value.ToString(); }
        public string ToString(string format, IFormatProvider provider) { return m_Value.ToString(format, provider); }
    }

    public struct ObscuredUInt : IEquatable<ObscuredUInt>, IFormattable
    {
        uint m_Value;

        ObscuredUInt(uint value) { m_Value = value; }

        public static implicit operator ObscuredUInt(uint value) { return new ObscuredUInt(value); }
        public static implicit operator uint(ObscuredUInt value) { return value.m_Value; }

        public bool Equals(ObscuredUInt other) { return m_Value == other.m_Value; }
        public override bool Equals(object obj) { return obj is ObscuredUInt && Equals((ObscuredUInt)obj); }
        public override int GetHashCode() { return m_Value.GetHashCode(); }
        public override string ToString() { return m_Value.ToString(); }
        public string ToString(string format, IFormatProvider provider) { return m_Value.ToString(format, provider); }
    }
}

/// <summary>
/// 大数运算
/// </summary>
public static class BigInteger
{
    // 溢出时取最大值
    public static ulong UlongAdd(ulong a, ulong b)
    {
        return ulong.MaxValue - a < b ? ulong.MaxValue : a + b;
    }
}

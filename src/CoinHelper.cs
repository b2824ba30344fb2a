public static class CoinHelper
{
    /// <summary>
    /// Whole coins with thousands separators.
    /// </summary>
    public static string FormatString(int coins)
    {
        return coins.ToString("N0");
    }
}

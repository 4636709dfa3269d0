namespace Pix
{
    /// <summary>
    /// The time unit chosen in the View > Units menu: grids multiply nanosecond values by CurrentScale and
    /// put CurrentString in the column labels.
    /// </summary>
    public static class UnitScale
    {
        public static float CurrentScale = 1;
        public static string CurrentString = "(ns)";
    }
}

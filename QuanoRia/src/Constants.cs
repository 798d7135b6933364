namespace QuanoRia
{
    /// <summary>
    /// Sizes shared by the lists and cells, in device-independent units.
    /// </summary>
    public static class Constants
    {
        public const int ListviewSingleRowHeight = 55;
        public const int ListviewDoubleRowHeight = 70;
        public const int ListviewDoubleRowWidth = 70;
        public const double ListviewHeaderHeight = 48;
        public const int ListviewHeaderHeightWithStatusbar = 72;
        public const int ListviewIcon = 32;
        public const int ListviewIconSmall = 16;
    }
}

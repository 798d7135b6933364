namespace QuanoRia
{
    /// <summary>
    /// Values of the int Type of songs and requests, as mapped by their TypeIcon.
    /// </summary>
    public static class MediaType
    {
        public const int Audio = 0;
        public const int Video = 1;
        public const int Karaoke = 2;
    }
}

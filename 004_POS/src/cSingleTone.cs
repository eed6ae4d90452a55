namespace POS
{
    /// <summary>
    /// The POS session: Lang is the language of the captions and messages ('E' English, any other
    /// value Arabic), from the POS config.
    /// </summary>
    public static class cSingleTone
    {
        public static char Lang { get; set; } = 'A';
    }
}

namespace AlveZo.Utilities {
    /// <summary>
    /// ASCII control characters used in printer data, as bytes.
    /// </summary>
    public static class ASCII {
        public const byte LF = 0x0A;
        public const byte CR = 0x0D;
    }
}

namespace CalveVan
{
    /// <summary>
    /// Library-wide settings, set once by SerialLibrary.Setup.
    /// </summary>
    public static class Config
    {
        /// <summary>
        /// JUST_LOG makes every controller loop open a logging bridge instead of real hardware.
        /// </summary>
        public static volatile SerialMode SerialMode = SerialMode.REAL;
    }
}

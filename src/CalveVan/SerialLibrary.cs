namespace CalveVan
{
    /// <summary>
    /// Entry point of the serial library: sets where log lines go and whether bridges are real.
    /// </summary>
    public static class SerialLibrary
    {
        public static void Setup(ILogger logger, SerialMode serialMode)
        {
            Utils.AssertNotNull(logger);
            Utils.Logger = logger;
            Config.SerialMode = serialMode;
            Utils.Log("Serial library set up in mode " + serialMode, LogLevel.Info);
        }
    }
}

namespace Spi4000App
{
    /// <summary>
    /// Instrument build numbers (SpiInterface.SpiBuildVersion) that features depend on.
    /// </summary>
    public static class Ver
    {
        /// <summary>
        /// The build that can switch its line input between 240 V and 480 V.
        /// </summary>
        public const int v4001 = 4001;
    }
}

namespace Evbetro
{
    /// <summary>
    /// Tipo di immersione in memoria, come i codici di DiveType (0 aria, 1 nitrox, 2 apnea, 3 gauge)
    /// </summary>
    public enum DiveMemoryType
    {
        /// <summary>
        /// Values equal the DiveType codes 2 and 3; don't renumber them.
        /// </summary>
        Free = 2,
        Gauge = 3
    }
}

namespace Evbetro.Algo
{
    /// <summary>
    /// Livello di altitudine della zona di immersione
    /// </summary>
    public enum LvlAltitude
    {
        Level0 = 0,
        Level1 = 1,
        Level2 = 2,
        Level3 = 3
    }

    /// <summary>
    /// Fattore di sicurezza dell'algoritmo
    /// </summary>
    public enum LvlSafetyFactor
    {
        Level0 = 0,
        Level1 = 1,
        Level2 = 2
    }

    /// <summary>
    /// Stato di calcolo delle soste profonde
    /// </summary>
    public enum DeepStopStatus
    {
        Calculation,
        Define,
        Execution,
        Off
    }

    /// <summary>
    /// Tipo di sosta
    /// </summary>
    public enum StopType
    {
        Deep,
        Decompressive
    }

    /// <summary>
    /// Unità di misura dell'algoritmo
    /// </summary>
    public enum AlgoUmSystemType
    {
        MetricSystem = 0,
        ImperialSystem = 1
    }
}

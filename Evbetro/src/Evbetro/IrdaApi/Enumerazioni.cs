namespace Evbetro.IrdaApi
{
    /// <summary>
    /// Tipo di frame del profilo (i due bit meno significativi del frame)
    /// </summary>
    public enum FrameRawType
    {
        /// <summary>
        /// Values equal the two low bits of a profile frame, so (raw &amp; 0x03) can be cast
        /// directly.
        /// </summary>
        ScubaDepthFrame = 0,
        FreeDepthFrame = 1,
        FreeSurfaceFrame = 2,
        TemperatureFrame = 3
    }

    /// <summary>
    /// Tipo di immersione di un record dell'indice del logbook (byte 22 di HeaderMiniRaw)
    /// </summary>
    public enum HeaderRawType
    {
        /// <summary>
        /// Air and Ean both download through DownloadScubaDiveAsync.
        /// </summary>
        Air = 0,
        Ean = 1,
        Free = 2,
        Gauge = 3
    }

    /// <summary>
    /// Unità di misura del dispositivo
    /// </summary>
    public enum UMSystemType
    {
        /// <summary>
        /// The device sends one byte, 0 or 255. The reads cast any other byte to an unnamed value.
        /// </summary>
        Metric = 0,
        Imperial = 255
    }

    /// <summary>
    /// Formato dell'ora del dispositivo
    /// </summary>
    public enum TimeFormatType
    {
        /// <summary>
        /// Same encoding as UMSystemType: one byte, 0 or 255.
        /// </summary>
        H24 = 0,
        H12 = 255
    }

    /// <summary>
    /// Tipo di immersione salvato in DB (DiveType)
    /// </summary>
    public enum eDiveType
    {
        /// <summary>
        /// Free and Gauge keep the same numbers as in HeaderRawType and DiveType, so casts between
        /// them preserve meaning.
        /// </summary>
        Free = 2,
        Gauge = 3
    }

    /// <summary>
    /// Modalità scuba dell'header (Mode)
    /// </summary>
    public enum eScubaMode
    {
        Scuba = 0
    }

    /// <summary>
    /// Tipo di immersione salvato in DB (DiveType)
    /// </summary>
    public enum DiveType
    {
        /// <summary>
        /// 2 and 3 match HeaderRawType.Free and Gauge. Air and Ean dives are not distinguished
        /// here.
        /// </summary>
        OpenCircuit = 0,
        ClosedCircuit = 1,
        Free = 2,
        Gauge = 3
    }
}

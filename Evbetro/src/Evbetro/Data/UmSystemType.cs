namespace Evbetro.Data
{
    /// <summary>
    /// Unità di misura del PC (ConfigEvbetroUCI.UM)
    /// </summary>
    public enum UmSystemType
    {
        /// <summary>
        /// These numbers are stored in the UM column, so existing values must not change.
        /// </summary>
        MetricSystem = 0,
        ImperialSystem = 1
    }
}

namespace Evbetro
{
    /// <summary>
    /// Versione delle API IrDA (IrdaApiV0..V3) da usare per un firmware di un modello
    /// </summary>
    public class DeviceCompatibility
    {
        public int FirmwareVersion { get; set; }
        public int Model { get; set; }
        public int Hardware { get; set; }
        public int RevApi { get; set; }
    }
}

namespace Evbetro
{
    /// <summary> Versione del firmware e modello di un dispositivo, con la revisione delle API IrDA che usa </summary>
    public class DeviceCompatibility
    {
        /// <summary>
        /// Plain holder; nothing here checks or limits any of the values.
        /// </summary>
        public int FirmwareVersion { get; set; }
        public int Model { get; set; }
        public int Hardware { get; set; }
        public int RevApi { get; set; }
    }
}

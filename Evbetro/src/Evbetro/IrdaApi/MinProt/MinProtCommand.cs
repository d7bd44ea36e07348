namespace Evbetro.IrdaApi.MinProt
{
    /// <summary>
    /// Comando MIN: codice comando e payload (al massimo MinProtocol.PAYLOAD_MAX_LEN byte)
    /// </summary>
    public class MinProtCommand
    {
        /// <summary>
        /// Codice comando
        /// </summary>
        public byte Command { get; private set; }

        /// <summary>
        /// Payload del comando (vuoto se assente)
        /// </summary>
        public byte[] Payload { get; private set; }

        /// <summary>
        /// With no payload the array is empty, so LEN is serialized as 0.
        /// </summary>
        public MinProtCommand(byte command) : this(command, new byte[0])
        {
        }

        /// <summary>
        /// Length is not checked here. MinProtFrame rejects payloads longer than PAYLOAD_MAX_LEN.
        /// </summary>
        public MinProtCommand(byte command, byte[] payload)
        {
            Command = command;
            Payload = payload;
        }
    }
}

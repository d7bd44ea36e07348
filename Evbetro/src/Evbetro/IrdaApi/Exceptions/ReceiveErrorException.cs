using System;

namespace Evbetro.IrdaApi.Exceptions
{
    /// <summary>
    /// Errore di ricezione XModem
    /// </summary>
    public class ReceiveErrorException : Exception
    {
        /// <summary>
        /// The message equals the type name. receiveXModemData signals the same condition with a
        /// plain Exception carrying this text, and callers compare Message strings.
        /// </summary>
        public ReceiveErrorException() : base("ReceiveErrorException")
        {
        }
    }
}

namespace Evbetro.IrdaApi
{
    /// <summary>
    /// Codice di errore di un comando verso il dispositivo
    /// </summary>
    public enum ErrorCodeType
    {
        None,
        GenericError,
        SerialPortNotSet,
        CommunicationBusy,
        TimeoutComunication
    }

    /// <summary>
    /// Risultato di un comando verso il dispositivo: esito, dato letto e codice di errore
    /// </summary>
    public class IrdaResult<T>
    {
        /// <summary>
        /// True se il comando ha avuto successo
        /// </summary>
        public bool Result { get; private set; }

        /// <summary>
        /// Dato restituito dal dispositivo
        /// </summary>
        public T Data { get; private set; }

        /// <summary>
        /// Codice di errore (None se il comando ha avuto successo)
        /// </summary>
        public ErrorCodeType ErrorCode { get; private set; }

        /// <summary>
        /// Success constructor: ErrorCode is always None when a result is built from data.
        /// </summary>
        public IrdaResult(T data)
        {
            Result = true;
            Data = data;
            ErrorCode = ErrorCodeType.None;
        }

        /// <summary>
        /// Failure with a specific code. Data is left at default(T).
        /// </summary>
        public IrdaResult(ErrorCodeType errorCode)
        {
            Result = false;
            ErrorCode = errorCode;
        }

        /// <summary>
        /// Only the outcome is known here, so a failure maps to GenericError. Data stays at
        /// default(T) in both cases.
        /// </summary>
        public IrdaResult(bool result)
        {
            Result = result;
            ErrorCode = result ? ErrorCodeType.None : ErrorCodeType.GenericError;
        }
    }
}

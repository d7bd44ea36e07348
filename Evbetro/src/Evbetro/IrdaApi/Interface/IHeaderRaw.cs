namespace Evbetro.IrdaApi.Interface
{
    /// <summary>
    /// Intestazione di un'immersione
    /// </summary>
    public interface IHeaderRaw
    {
        /// <summary>
        /// Dimensione in byte dell'header, compreso il Crc
        /// </summary>
        int HeaderDimension { get; }
    }
}

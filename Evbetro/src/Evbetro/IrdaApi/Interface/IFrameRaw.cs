namespace Evbetro.IrdaApi.Interface
{
    /// <summary>
    /// Frame di 2 byte del profilo di un'immersione
    /// </summary>
    public interface IFrameRaw
    {
        /// <summary>
        /// Tipo frame
        /// </summary>
        FrameRawType FrameType { get; }
    }
}

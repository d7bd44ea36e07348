using System.Collections.Generic;
using Evbetro.IrdaApi.Interface;

namespace Evbetro.IrdaApi.Data
{
    /// <summary>
    /// Rappresentazione binaria del logbook Free
    /// </summary>
    public class FreeLogbookRaw
    {
        /// <summary>
        /// Header del logbook
        /// </summary>
        public IHeaderRaw Header
        { get; private set; }

        /// <summary>
        /// Frames da inviare in formato binario
        /// </summary>
        public IEnumerable<IFrameRaw> Frames
        { get; private set; }

        /// <summary>
        /// Both references are stored as given. Frames is not enumerated or copied here.
        /// </summary>
        public FreeLogbookRaw(IHeaderRaw header, IEnumerable<IFrameRaw> frames)
        {
            this.Header = header;
            this.Frames = frames;
        }
    }
}

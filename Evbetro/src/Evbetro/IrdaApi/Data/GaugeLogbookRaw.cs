using System.Collections.Generic;
using Evbetro.IrdaApi.Interface;

namespace Evbetro.IrdaApi.Data
{
    /// <summary>
    /// Rappresentazione binaria del logbook Gauge
    /// </summary>
    public class GaugeLogbookRaw
    {
        /// <summary>
        /// Header del logbook
        /// </summary>
        public IHeaderRaw Header
        { get; private set; }

        /// <summary>
        /// Frames del profilo in formato binario
        /// </summary>
        public IEnumerable<IFrameRaw> Frames
        { get; private set; }

        /// <summary>
        /// Both references are stored as given, with no null check. Frames stays the caller's
        /// enumerable, so a lazy sequence is evaluated each time it is walked.
        /// </summary>
        public GaugeLogbookRaw(IHeaderRaw header, IEnumerable<IFrameRaw> frames)
        {
            this.Header = header;
            this.Frames = frames;
        }
    }
}

/*
 * Pairs one header with its frames, holding both exactly as the constructor receives them, with no
 * checks; neither can be replaced afterwards.
 */
using Evbetro.IrdaApi.Extension;
using Evbetro.IrdaApi.Interface;
using System.Collections.Generic;

namespace Evbetro.IrdaApi.Data
{
    /// <summary>
    /// Raw Data del Binary Dump
    /// </summary>
    public class ScubaLogbookRaw
    {
        public IHeaderRaw Header { get; private set; }
        public IEnumerable<IFrameRaw> Frames { get; private set; }

        public ScubaLogbookRaw(IHeaderRaw header, IEnumerable<IFrameRaw> frames)
        {
            Header = header;
            Frames = frames;
        }
    }    
}

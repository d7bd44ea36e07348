using System;
using System.Collections.Generic;
using Evbetro.IrdaApi.Extension;
using Evbetro.IrdaApi.Interface;

namespace Evbetro.IrdaApi.Data
{
    /// <summary>
    /// <pre>
    /// FD DDDD DDDD DDFF
    ///  - FD: Tipo Frame (Profondità)
    ///  - D:  Dato Profondità (Decimi di metro)
    ///  - F:  Spare, indentifica il tipo di frame
    /// </pre>
    /// </summary>
    public class FreeDepthFrame : IFrameRaw
    {
        public FrameRawType FrameType
        {
            get;
            private set;
        }

        /// <summary>
        /// Profondita' dmSW
        /// </summary>
        public ushort Depth
        {
            get;
            private set;
        }

        /// <summary>
        /// Only the first two bytes are read, and any later bytes are ignored. A buffer shorter
        /// than two bytes throws from the conversion rather than FrameFormatException.
        /// </summary>
        public FreeDepthFrame(IEnumerable<byte> buffer)
            : this(buffer.LEndTo<ushort>())
        {
        }

        /// <summary>
        /// The two low bits are the frame code and must be 01. Bits 2-12 hold the depth in tenths
        /// of a metre, so 0x0029 gives 10 dm (1.0 m), up to 2047 dm.
        /// </summary>
        public FreeDepthFrame(ushort rawValue)
        {
            //Controllo codice frame
            if ((rawValue & 0x03) != 0x01)
            {
                throw new FrameFormatException();
            }

            this.FrameType = FrameRawType.FreeDepthFrame;
            //Profondità
            this.Depth = (ushort)((rawValue >> 2) & 0x07FF);
        }

        public override string ToString()
        {
            return string.Format("Type: {0}\tDepth: {1} dmSW\n", (int)FrameType, Depth);
        }
    }
}

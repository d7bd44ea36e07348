using System;
using System.Collections.Generic;
using Evbetro.IrdaApi.Extension;
using Evbetro.IrdaApi.Interface;

namespace Evbetro.IrdaApi.Data
{
    /// <summary>
    /// <pre>
    /// FD DDDD DDDD DDFF
    ///  - FD: Tipo Frame (Superficie)
    ///  - D:  Dato Superficie (Secondi)
    ///  - F:  Spare, indentifica il tipo di frame
    /// </pre>
    /// </summary>
    public class FreeSurfaceFrame : IFrameRaw
    {
        public FrameRawType FrameType
        {
            get;
            private set;
        }

        /// <summary>
        /// Tempo in superfice in secondi
        /// </summary>
        public TimeSpan SurfaceTime
        {
            get;
            private set;
        }

        /// <summary>
        /// Only the first two bytes are read. A shorter buffer throws from the conversion rather
        /// than FrameFormatException.
        /// </summary>
        public FreeSurfaceFrame(IEnumerable<byte> buffer)
            : this(buffer.LEndTo<ushort>())
        {
        }

        /// <summary>
        /// The two low bits must be 10, and the other 14 bits are seconds. So 0x00FE gives 63 s,
        /// and the largest value is 16383 s.
        /// </summary>
        public FreeSurfaceFrame(ushort rawValue)
        {
            //Controllo codice frame
            if ((rawValue & 0x03) != 0x02)
            {
                throw new FrameFormatException();
            }

            this.FrameType = FrameRawType.FreeSurfaceFrame;
            this.SurfaceTime = new TimeSpan(0, 0, (rawValue >> 2) & 0x3FFF);
        }

        public override string ToString()
        {
            return string.Format("Type: {0}\tSurf time: {1} Sec\n", (int)FrameType, SurfaceTime.TotalSeconds);
        }
    }
}

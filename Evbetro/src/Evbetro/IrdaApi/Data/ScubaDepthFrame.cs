using Evbetro.IrdaApi.Interface;

namespace Evbetro.IrdaApi.Data
{
    /// <summary>
    /// <pre>
    /// SSGD DDDD DDDD DDFF (ushort little endian)
    ///  - bit 0-1:   F, tipo frame (0 = profondità scuba)
    ///  - bit 2-12:  D, profondità (decimi di metro)
    ///  - bit 13:    G, gas in uso (0 = Gas1, 1 = Gas2)
    ///  - bit 14-15: S, spare
    /// </pre>
    /// </summary>
    public class ScubaDepthFrame : IFrameRaw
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
        /// Indice del gas in uso
        /// </summary>
        public ushort Gas
        {
            get;
            // Protected so that ScubaDepthFrame3 can replace the one-bit gas with its two-bit
            // field.
            protected set;
        }

        /// <summary>
        /// The two low bits must be 0 (scuba depth frame), otherwise FrameFormatException. Frames
        /// of the other three types have to go to their own classes.
        /// </summary>
        public ScubaDepthFrame(ushort rawValue)
        {
            //Controllo codice frame
            if ((rawValue & 0x03) != 0x00)
            {
                throw new FrameFormatException();
            }

            this.FrameType = FrameRawType.ScubaDepthFrame;
            // 11-bit depth in dm, range 0-2047 (204.7 m). Example: raw 0x2190 >> 2 = 0x864, &
            // 0x7FF = 100, which is 10.0 m.
            this.Depth = (ushort)((rawValue >> 2) & 0x07FF);
            // Bit 13 only. For 0x2190, (0x2190 >> 13) & 1 = 1, which is Gas2.
            this.Gas = (ushort)((rawValue >> 13) & 0x01);
        }
    }
}

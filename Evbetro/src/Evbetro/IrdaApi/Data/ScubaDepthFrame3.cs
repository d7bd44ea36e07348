namespace Evbetro.IrdaApi.Data
{
    /// <summary>
    /// <pre>
    /// SGGD DDDD DDDD DDFF (ushort little endian)
    ///  - bit 0-1:   F, tipo frame (0 = profondità scuba)
    ///  - bit 2-12:  D, profondità (decimi di metro)
    ///  - bit 13-14: G, gas in uso (0 = Gas1, 1 = Gas2, 2 = Gas3)
    ///  - bit 15:    spare
    /// </pre>
    /// </summary>
    public class ScubaDepthFrame3 : ScubaDepthFrame
    {
        public ScubaDepthFrame3(ushort rawValue) : base(rawValue)
        {
            // The base has already validated the frame type and set Gas from bit 13. It is
            // overwritten with bits 13-14, range 0-3, so 0x4000 gives Gas 2.
            this.Gas = (ushort)((rawValue >> 13) & 0x03);
        }
    }
}

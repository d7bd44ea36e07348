using Evbetro.IrdaApi.Extension;
using Evbetro.IrdaApi.Interface;
using System;

namespace Evbetro.IrdaApi.Data
{
    /// <summary>
    /// Raw Data del Binary Dump
    /// </summary>
    public class TemperatureFrame : IFrameRaw
    {
        /// <summary>
        /// Tipo frame
        /// </summary>
        public FrameRawType FrameType { get; private set; }

        /// <summary>
        /// Temperature
        /// </summary>
        public float Temperature { get; private set; }

        /// <summary>
        /// Costruttore di un temperature frame built from buffer
        /// </summary>
        /// <param name="buffer"></param>
        public TemperatureFrame(System.Collections.Generic.IEnumerable<byte> buffer) : this(buffer.LEndTo<UInt16>())
        {

        }

        /// <summary>
        /// Costruttore di un temperature frame built from raw value
        /// </summary>
        /// <param name="rawValue"></param>
        public TemperatureFrame(UInt16 rawValue)
        {
            // The two low bits are the frame tag and must both be set (binary …11). Any other
            // value is not a temperature frame and is refused.
            if ((rawValue & 0x03) != 0x03)
            {
                throw new FrameFormatException();
            }

            FrameType = FrameRawType.TemperatureFrame;

            // Bits 2–14 hold the magnitude in tenths of a degree, up to 8191 (819.1 °C). Bit 15 is
            // a separate sign flag, not two's complement.
            UInt16 tmpValue = (UInt16)((rawValue >> 2) & 0x1FFF);
            // For example, raw 0x00EF is 59 << 2 | 3 and gives 5.9 °C; 0x80EF gives −5.9 °C.
            if (rawValue >> 15 == 0)
            {   // Temperatura Positiva
                Temperature = tmpValue / 10f;
            }
            else
            {   // Temperatura Negativa
                Temperature = tmpValue * -1f / 10f;
            }
        }
            
        /// <summary>
        /// Override me
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format("Type: {0} \tTemperature: {1} °C\n", (int)FrameType, Temperature);
        }
    }
}

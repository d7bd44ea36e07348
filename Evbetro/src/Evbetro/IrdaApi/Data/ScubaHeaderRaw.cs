using Evbetro.IrdaApi.Interface;
using System.Collections.Generic;
using System.Linq;

namespace Evbetro.IrdaApi.Data
{
    /// <summary>
    /// Raw Data del Binary Dump - header scuba di 90 byte dell'API V0
    /// <pre>
    /// Byte 0-1   Id
    /// Byte 2-5   Indirizzo iniziale del profilo
    /// Byte 6-9   Indirizzo finale del profilo
    /// Byte 10-11 Numero campioni del profilo
    /// Byte 12-17 Inizio: anno (ushort), mese, giorno, ore, minuti
    /// Byte 18-19 Fine: ore, minuti
    /// Byte 20-21 Durata in secondi
    /// Byte 22    Mode          Byte 23 StopMode     Byte 24 Altitude    Byte 25 SafetyFactor
    /// Byte 26    Gas1PPO2Max   Byte 27 Gas1O2Perc   Byte 28 Gas2PPO2Max Byte 29 Gas2O2Perc
    /// Byte 30-31 Autozero
    /// Byte 32    CnsStart      Byte 33 RgbnEnne     Byte 34 RgbnPMaxLastDive
    /// Byte 35-36 Intervallo di superficie (minuti)
    /// Byte 37-72 Tissue1..Tissue9 (uint32 ciascuno)
    /// Byte 73-74 MaxDepth (dm)  Byte 75-76 AverageDepth (dm)  Byte 77-78 MinTemperature (short, decimi di °C)
    /// Byte 79    MaxSpeedLvl   Byte 80 DecoDive     Byte 81 DecoStopTempViolation
    /// Byte 82    DecoStopViolation  Byte 83 MaxPPO2Violation  Byte 84 DeepStopEnable
    /// Byte 85    CnsEnd        Byte 86 StartSpeedFactorAlarmStatus  Byte 87 Reserved
    /// Byte 88-89 Crc
    /// </pre>
    /// Come ScubaHeaderRaw1 (92 byte) senza i due byte riservati 88-89. Valori little endian.
    /// </summary>
    public class ScubaHeaderRaw : ScubaHeaderRaw1, IHeaderRaw
    {
        /// <summary>
        /// Dimensione
        /// </summary>
        public new const int SCUBA_HEADER_RAW_DIMENSION = 90;

        /// <summary>
        /// Hides ScubaHeaderRaw1's member. Through IHeaderRaw, which this class re-implements, it
        /// reports the 90 bytes actually read, not the 92 of the padded form.
        /// </summary>
        public new int HeaderDimension { get { return SCUBA_HEADER_RAW_DIMENSION; } }

        /// <summary>
        /// Needs exactly 90 bytes, otherwise HeaderFormatException. Two zero bytes go in at offset
        /// 88, so the Crc moves to 90-91 and the V1 base receives 88 + 2 + 2 = 92 bytes. The V0
        /// class derives from the V1 one.
        /// </summary>
        public ScubaHeaderRaw(IEnumerable<byte> buffer)
            : base(buffer.Count() == SCUBA_HEADER_RAW_DIMENSION ? buffer.Take(88).Concat(new byte[2]).Concat(buffer.Skip(88)) : throw new HeaderFormatException())
        {
        }
    }
}

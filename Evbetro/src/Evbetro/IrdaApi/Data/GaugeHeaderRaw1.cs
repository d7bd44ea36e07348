using System.Collections.Generic;
using System.Linq;
using Evbetro.IrdaApi.Interface;

namespace Evbetro.IrdaApi.Data
{
    /// <summary>
    /// Rappresentazione binaria dell'intestazione (i primi 40 bytes) del profilo Gauge, API V1-V3
    /// <pre>
    /// Byte 0-1   Id
    /// Byte 2-5   Indirizzo iniziale del profilo
    /// Byte 6-9   Indirizzo finale del profilo
    /// Byte 10-11 Numero campioni del profilo
    /// Byte 12-17 Inizio: anno (ushort), mese, giorno, ore, minuti
    /// Byte 18-19 Fine: ore, minuti
    /// Byte 20-21 Durata in secondi
    /// Byte 22-23 Autozero
    /// Byte 24-25 Profondità massima (dm)
    /// Byte 26-27 Profondità media (dm)
    /// Byte 28-29 Temperatura minima (short, decimi di °C)
    /// Byte 30    Max speed lvl
    /// Byte 31-34 Cronometro: ore (ushort), minuti, secondi
    /// Byte 35-37 Spare
    /// Byte 38-39 Crc
    /// </pre>
    /// Come GaugeHeaderRaw (38 byte, API V0) con due byte spare in più prima del Crc. Valori little endian.
    /// </summary>
    public class GaugeHeaderRaw1 : GaugeHeaderRaw, IHeaderRaw
    {
        /// <summary>
        /// Dimensione in byte di un Header, compreso il campo Header.Crc
        /// </summary>
        public new const int GAUGE_HEADER_RAW_DIMENSION = 40;

        /// <summary>
        /// Hides the base member. Because this class lists IHeaderRaw again, a call through the
        /// interface binds here and returns 40, not the base 38.
        /// </summary>
        public new int HeaderDimension { get { return GAUGE_HEADER_RAW_DIMENSION; } }

        /// <summary>
        /// Accepts exactly 40 bytes, otherwise HeaderFormatException. Bytes 0-35 and the Crc at
        /// 38-39 go to the V0 base as 36 + 2 = 38 bytes. The spare bytes 36-37 are dropped.
        /// </summary>
        public GaugeHeaderRaw1(IEnumerable<byte> buffer)
            : base(buffer.Count() == GAUGE_HEADER_RAW_DIMENSION ? buffer.Take(36).Concat(buffer.Skip(38)) : throw new HeaderFormatException())
        {
        }
    }
}

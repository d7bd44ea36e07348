using System.Collections.Generic;
using System.Linq;
using Evbetro.IrdaApi.Extension;

namespace Evbetro.IrdaApi.Data
{
    /// <summary>
    /// Record di 23 byte dell'indice del logbook (RD_HEADER_LOGBOOK)
    /// <pre>
    /// Byte 0-1   Id (progressivo immersione, 0 = record vuoto)
    /// Byte 2-5   Indirizzo iniziale del profilo
    /// Byte 6-9   Indirizzo finale del profilo
    /// Byte 10-11 Numero campioni del profilo
    /// Byte 12-17 Inizio: anno (ushort), mese, giorno, ore, minuti
    /// Byte 18-19 Fine: ore, minuti
    /// Byte 20-21 Durata in secondi
    /// Byte 22    Tipo (HeaderRawType: Air 0, Ean 1, Free 2, Gauge 3)
    /// </pre>
    /// I byte 0-21 sono i primi 22 byte di ogni header completo. Valori little endian.
    /// </summary>
    public class HeaderMiniRaw
    {
        /// <summary>
        /// Dimensione in byte di un record
        /// </summary>
        public const int HEADER_MINI_RAW_DIMENSION = 23;

        /// <summary>
        /// Progressive dive number. Records with 0 are empty slots, and DownloadHeaderMini drops
        /// them.
        /// </summary>
        public int Id
        { get; private set; }
        /// <summary>
        /// Samples in the profile. ReadLogHeaders and ReadLog skip records with 0 because they have
        /// no profile to download.
        /// </summary>
        public int ProfileSampleNumber
        { get; private set; }
        public HeaderRawType Type
        { get; private set; }

        /// <summary>
        /// Needs exactly 23 bytes, otherwise HeaderFormatException. Fields are then read by offset
        /// from the same enumerable, so a lazy source is enumerated once per read.
        /// </summary>
        public HeaderMiniRaw(IEnumerable<byte> buffer)
        {
            if (buffer.Count() != HEADER_MINI_RAW_DIMENSION)
                throw new HeaderFormatException();

            this.Id = buffer.LEndTo<ushort>(0);
            this.ProfileSampleNumber = buffer.LEndTo<ushort>(10);
            // The byte is cast without range checking. A value other than 0-3 becomes an unnamed
            // HeaderRawType, and no case in DownloadLogAsync matches it.
            this.Type = (HeaderRawType)buffer.LEndTo<byte>(22);
        }
    }
}

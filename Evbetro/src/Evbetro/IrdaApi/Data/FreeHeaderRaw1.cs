/*
 * Decodes a fixed 38-byte header into read-only properties. The first 31 bytes use the same layout
 * as the 34-byte FreeHeaderRaw. This header then adds a best-dip duration, three spare bytes, and
 * a CRC at offset 36. Construction validates the length, reads each field at its offset, and turns
 * any decoding failure into HeaderFormatException. ToString prints durations in minutes, except
 * the best dip, which prints in seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evbetro.IrdaApi.Extension;
using Evbetro.IrdaApi.Interface;

namespace Evbetro.IrdaApi.Data
{
    /// <summary>
    /// Rappresentazione binaria dell'intestazione(i primi 38 bytes) del profilo Free
    /// </summary>
    /// <remarks>http://en.wikipedia.org/wiki/Data_structure_alignment</remarks>
    public class FreeHeaderRaw1 : IHeaderRaw
    {
        /// <summary>
        /// Dimensione in byte di un Header, compreso il campo Header.Crc
        /// </summary>
        public const int FREE_HEADER_RAW_DIMENSION = 38;

        /// <summary>
        /// Reported through IHeaderRaw, so a reader holding only the interface knows this variant
        /// takes 38 bytes, not 34.
        /// </summary>
        public int HeaderDimension { get { return FREE_HEADER_RAW_DIMENSION; } }

        public int Id
        { get; private set; }
        public uint ProfileStartAddress
        { get; private set; }
        public uint ProfileEndAddress
        { get; private set; }
        public int ProfileSampleNumber
        { get; private set; }
        public DateTime DateStart
        { get; private set; }
        public DateTime DateEnd
        { get; private set; }
        public TimeSpan SessionTime
        { get; private set; }
        public int DiveNumber
        { get; private set; }
        public int MaxDepth
        { get; private set; }
        public float MinTemperature
        { get; private set; }
        public TimeSpan SurfaceTime
        { get; private set; }
        public TimeSpan DiveTime
        { get; private set; }
        /// <summary>
        /// Duration read from a two-byte count of seconds at offset 31.
        /// </summary>
        public TimeSpan BestDipTime
        { get; private set; }
        public int Crc
        { get; private set; }

        public FreeHeaderRaw1(IEnumerable<byte> buffer)
        {
            // Rejects any buffer that is not exactly 38 bytes, so a 34-byte header can't be
            // decoded here by mistake. Count() and the ToArray calls inside LEndTo each enumerate
            // the sequence.
            if (buffer.Count() != FREE_HEADER_RAW_DIMENSION)
                throw new HeaderFormatException();

            try
            {
                this.Id = buffer.LEndTo<ushort>(0);
                this.ProfileStartAddress = buffer.LEndTo<uint>(2);
                this.ProfileEndAddress = buffer.LEndTo<uint>(6);
                this.ProfileSampleNumber = buffer.LEndTo<ushort>(10);
                int year = buffer.LEndTo<ushort>(12);
                int month = buffer.LEndTo<byte>(14);
                int day = buffer.LEndTo<byte>(15);
                int hour = buffer.LEndTo<byte>(16);
                int minute = buffer.LEndTo<byte>(17);
                this.DateStart = new DateTime(year, month, day, hour, minute, 0);
                hour = buffer.LEndTo<byte>(18);
                minute = buffer.LEndTo<byte>(19);
                this.DateEnd = new DateTime(year, month, day, hour, minute, 0);
                // The end shares the start's date. If it falls earlier, the session is taken to
                // end after midnight: start 22:40 and end 01:05 gives an end of 01:05 the next
                // day.
                if (DateEnd < DateStart)
                {
                    DateEnd = DateEnd.AddDays(1);
                }
                // Seconds as a ushort, so at most 65535 seconds, about 18.2 hours. For example,
                // 3600 gives one hour.
                this.SessionTime = new TimeSpan(0, 0, buffer.LEndTo<ushort>(20));
                this.DiveNumber = buffer.LEndTo<byte>(22);
                this.MaxDepth = buffer.LEndTo<ushort>(23);
                // The short holds tenths of a degree, so a raw -8 gives -0.8.
                this.MinTemperature = buffer.LEndTo<short>(25) / 10.0F;
                this.SurfaceTime = new TimeSpan(0, 0, buffer.LEndTo<ushort>(27));
                this.DiveTime = new TimeSpan(0, 0, buffer.LEndTo<ushort>(29));
                // Offsets 31–32. Because this is read here, the spare area starts at 33, and the
                // CRC moves to 36.
                this.BestDipTime = new TimeSpan(0, 0, buffer.LEndTo<ushort>(31));
                //33-35 Spare
                this.Crc = buffer.LEndTo<ushort>(36);
            }
            catch (Exception)
            {
                // Wraps short reads and invalid date parts alike, so callers can catch one
                // exception type.
                throw new HeaderFormatException();
            }
        }

        public override string ToString()
        {
            // BestDipTime prints as TotalSeconds, while the other durations print as TotalMinutes.
            // For example, 75 seconds shows as 75 here and as 1.25 in the minute fields.
            return string.Format("" +
            "Id: {0} \n" +
            "Profile Add: {1} - {2} \n" +
            "Sample Nr: {3} \n" +
            "Inizio: {4} \n" +
            "Fine: {5} \n" +
            "Durata sessione (Min): {6} \n" +
            "Numero tuffi: {7} \n" +
            "Max Depth: {8} \n" +
            "Min Temperature: {9} \n" +
            "Tempo di superficie(Min): {10} \n" +
            "Tempo di profondità(Min): {11} \n" +
            "Tempo del tuffo più lungo in secondi(Sec): {12} \n" +
            "CRC: {13} \n",
            this.Id,
            this.ProfileStartAddress,
            this.ProfileEndAddress,
            this.ProfileSampleNumber,
            this.DateStart.ToString(),
            this.DateEnd.ToString(),
            this.SessionTime.TotalMinutes,
            this.DiveNumber,
            this.MaxDepth,
            this.MinTemperature,
            this.SurfaceTime.TotalMinutes,
            this.DiveTime.TotalMinutes,
            this.BestDipTime.TotalSeconds,
            this.Crc);
        }
    }
}

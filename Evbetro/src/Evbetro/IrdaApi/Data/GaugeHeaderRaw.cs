/*
 * Decodes a fixed 38-byte header into read-only properties. It shares the first 20 bytes (id,
 * profile addresses, sample count, start and end time) with the Free headers. After that come dive
 * time, an autozero value, maximum and average depth, temperature, a speed level and a stopwatch
 * reading. The constructor validates the length, reads each field at its offset, and turns any
 * failure into HeaderFormatException. ToString formats the values for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evbetro.IrdaApi.Extension;
using Evbetro.IrdaApi.Interface;

namespace Evbetro.IrdaApi.Data
{
    /// <summary>
    /// Rappresentazione binaria dell'intestazione(i primi 38 bytes) del profilo Gauge
    /// </summary>
    /// <remarks>http://en.wikipedia.org/wiki/Data_structure_alignment</remarks>
    public class GaugeHeaderRaw : IHeaderRaw
    {
        /// <summary>
        /// Dimensione in byte di un Header, compreso il campo Header.Crc
        /// </summary>
        public const int GAUGE_HEADER_RAW_DIMENSION = 38;

        /// <summary>
        /// Lets code holding an IHeaderRaw learn the 38-byte size without knowing the concrete
        /// type.
        /// </summary>
        public int HeaderDimension { get { return GAUGE_HEADER_RAW_DIMENSION; } }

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
        public TimeSpan DiveTime
        { get; private set; }
        public int Autozero
        { get; private set; }
        public int MaxDepth
        { get; private set; }
        public int AverageDepth
        { get; private set; }
        public float MinTemperature
        { get; private set; }
        public int MaxSpeedLvl
        { get; private set; }
        public TimeSpan LastChrono
        { get; private set; }
        public int Crc
        { get; private set; }

        /// <summary>
        /// Offsets: 0 Id, 2 and 6 addresses, 10 sample count, 12 year, 14–17 start
        /// month/day/hour/minute, 18–19 end hour/minute, 20 dive seconds, 22 autozero, 24 max
        /// depth, 26 average depth, 28 temperature, 30 speed level, 31 chrono hours (2 bytes), 33
        /// minutes, 34 seconds, 35 spare, 36 CRC.
        /// </summary>
        public GaugeHeaderRaw(IEnumerable<byte> buffer)
        {
            // Exact length is required. A longer buffer is rejected rather than read only in part.
            if (buffer.Count() != GAUGE_HEADER_RAW_DIMENSION)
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
                // The end borrows the start's date. An end before the start is moved to the next
                // day, so 23:30 to 00:15 becomes a 45-minute span.
                if (DateEnd < DateStart)
                {
                    DateEnd = DateEnd.AddDays(1);
                }
                this.DiveTime = new TimeSpan(0, 0, buffer.LEndTo<ushort>(20));
                this.Autozero = buffer.LEndTo<ushort>(22);
                this.MaxDepth = buffer.LEndTo<ushort>(24);
                this.AverageDepth = buffer.LEndTo<ushort>(26);
                // Signed tenths of a degree: 125 gives 12.5 and -20 gives -2.0.
                this.MinTemperature = buffer.LEndTo<short>(28) / 10.0F;
                this.MaxSpeedLvl = buffer.LEndTo<byte>(30);
                // TimeSpan adds the three parts without checking their range, so 1 hour, 75
                // minutes and 5 seconds give 2:15:05.
                this.LastChrono = new TimeSpan(buffer.LEndTo<ushort>(31), buffer.LEndTo<byte>(33), buffer.LEndTo<byte>(34));
                //35 Spare
                this.Crc = buffer.LEndTo<ushort>(36);
            }
            catch (Exception)
            {
                // Covers too-short reads and invalid date parts. The original exception is
                // discarded.
                throw new HeaderFormatException();
            }
        }

        public override string ToString()
        {
            // LastChrono uses TimeSpan's default format, such as 01:30:05, while DiveTime shows as
            // TotalMinutes.
            return string.Format("" +
            "Id: {0} \n" +
            "Profile Add: {1} - {2} \n" +
            "Sample Nr: {3} \n" +
            "Inizio: {4} \n" +
            "Fine: {5} \n" +
            "Durata (Min): {6} \n" +
            "Autozero: {7} \n" +
            "Max Depth: {8} \n" +
            "Average Depth: {9} \n" +
            "Min Temperature: {10} \n" +
            "Max Speed Lvl: {11} \n" +
            "Cronometro: {12} \n" +
            "CRC: {13} \n",
            this.Id,
            this.ProfileStartAddress,
            this.ProfileEndAddress,
            this.ProfileSampleNumber,
            this.DateStart.ToString(),
            this.DateEnd.ToString(),
            this.DiveTime.TotalMinutes,
            this.Autozero,
            this.MaxDepth,
            this.AverageDepth,
            this.MinTemperature,
            this.MaxSpeedLvl,
            this.LastChrono,
            this.Crc);
        }
    }
}

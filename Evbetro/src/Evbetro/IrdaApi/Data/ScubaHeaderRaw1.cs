using Evbetro.IrdaApi.Extension;
using Evbetro.IrdaApi.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Evbetro.IrdaApi.Data
{


    /// <summary>
    /// Raw Data del Binary Dump - Modalità profili obbligatori e gas analis
    /// </summary>
    public class ScubaHeaderRaw1 : IHeaderRaw
    {
        /// <summary>
        /// Dimensione
        /// </summary>
        public const int SCUBA_HEADER_RAW_DIMENSION = 92;

        /// <summary>
        /// Dimensione dell'header
        /// </summary>
        public int HeaderDimension
        {
            get
            {
                return SCUBA_HEADER_RAW_DIMENSION;
            }
        }

        public int  Id { get; private set; }
        public UInt32 ProfileStartAddress { get; private set; }
        public UInt32 ProfileEndAddress { get; private set; }
        public int ProfileSampleNumber { get; private set; }
        public DateTime DateStart { get; private set; }
        public DateTime DateEnd { get; private set; }
        public TimeSpan DiveTime { get; private set; }
        public int Mode { get; private set; }
        public bool StopMode { get; private set; }
        public int Altitude { get; private set; }
        public int SafetyFactor { get; private set; }
        public int Gas1PPO2Max { get; private set; }
        public int Gas1O2Perc { get; private set; }
        public int Gas2PPO2Max { get; private set; }
        public int Gas2O2Perc { get; private set; }
        public int Autozero { get; private set; }
        public int CnsStart { get; private set; }
        public int RgbnEnne { get; private set; }
        public int RgbnPMaxLastDive { get; private set; }
        public TimeSpan SurfaceTime { get; private set; }
        public UInt32 Tissue1 { get; private set; }
        public UInt32 Tissue2 { get; private set; }
        public UInt32 Tissue3 { get; private set; }
        public UInt32 Tissue4 { get; private set; }
        public UInt32 Tissue5 { get; private set; }
        public UInt32 Tissue6 { get; private set; }
        public UInt32 Tissue7 { get; private set; }
        public UInt32 Tissue8 { get; private set; }
        public UInt32 Tissue9 { get; private set; }
        public int MaxDepth { get; private set; }
        public int AverageDepth { get; private set; }
        public float MinTemperature { get; private set; }
        public int MaxSpeedLvl { get; private set; }
        public bool DecoDive { get; private set; }
        public bool DecoStopTempViolation { get; private set; }
        public bool DecoStopViolation { get; private set; }
        public bool MaxPPO2Violation { get; private set; }
        public bool DeepStopEnable { get; private set; }
        public int CnsEnd { get; private set; }
        public bool StartSpeedFactorAlarmStatus { get; private set; }
        public int Crc { get; private set; }

        /// <summary>
        /// Parses one header record. The buffer must hold exactly SCUBA_HEADER_RAW_DIMENSION (92)
        /// bytes; any other length is refused before a field is read, so every fixed offset below
        /// stays inside it.
        /// </summary>
        public ScubaHeaderRaw1(IEnumerable<byte> buffer)
        {
            if (buffer.Count() != SCUBA_HEADER_RAW_DIMENSION)
            {
                throw new HeaderFormatException();
            }

            // Any failure while decoding is turned into HeaderFormatException, including a month
            // of 0 or 13, a day past the month's end or an hour above 23 rejected by the DateTime
            // constructor.
            try
            {
                //Byte 0-1 -> 0x44,0x4c
                //Byte 2-5 -> Indirizzo iniziale del profilo hp - bigendian
                //Byte 6-9 -> Indirizzo finale del profilo hp - bigendian
                //Byte 10-11 -> Numero campioni di profilo hp
                //Byte 12-13 -> Anno - Ascii stringa ["2019"] bigendian
                //Byte 14 ->  Mese
                //Byte 15 -> Giorno
                //Byte 16 -> Ore (mostrato locale)
                //Byte 17 -> Minuti
                //Byte 18 -> Ore di fine immersione (mostrato locale)
                //Byte 19 ->  Minuti di fine immersione
                //Byte 20-21 -> Durata immersione in secondi  (deve essere mostrato come minuti:(tronco la parte decimale))

                Id = buffer.LEndTo<ushort>(0);
                // Ushort fields take 2 bytes and UInt32 fields take 4, so each offset is the
                // previous one plus that width: 2 + 4 = 6, then 6 + 4 = 10.
                ProfileStartAddress = buffer.LEndTo<UInt32>(2);
                ProfileEndAddress = buffer.LEndTo<UInt32>(6);
                ProfileSampleNumber = buffer.LEndTo<UInt16>(10);
                int year = buffer.LEndTo<ushort>(12);
                int month = buffer.LEndTo<byte>(14);
                int day = buffer.LEndTo<byte>(15);
                int hour = buffer.LEndTo<byte>(16);
                int minutes = buffer.LEndTo<byte>(17);
                // Seconds are not stored, so both timestamps fall on a whole minute.
                DateStart = new DateTime(year, month, day, hour, minutes, 0);
                hour = buffer.LEndTo<byte>(18);
                minutes = buffer.LEndTo<byte>(19);
                // Only hour and minutes are stored for the end, so it is first built on the start
                // day.
                DateEnd = new DateTime(year, month, day, hour, minutes, 0);
                // An end earlier than the start means midnight was crossed: start 23:40 and end
                // 00:25 give 00:25 on the next day. Equal times stay on the same day.
                if (DateEnd < DateStart)
                {
                    // E' passata la mezzanotte
                    DateEnd = DateEnd.AddDays(1);                    
                }
                // Stored in seconds; the UInt16 caps it at 65535 s, about 18 h 12 min. For
                // example, 2730 s is 45 min 30 s, which ToString prints as 45.5.
                DiveTime = new TimeSpan(0, 0, buffer.LEndTo<UInt16>(20));


                //Info in range 22-34
                //Byte 22 -> Tipologia di modalità inet (0: Air 1: Nx) - vdi gestione estesa spp (Gas 1 5 Air)
                //Byte 23 -> Tipologia di modalità deco/sfc (from inet 1+2 = 0 or Gas2 or 0) - vdi 0/1
                //Byte 24 -> Altitude (from inet hp  min value 40)
                //Byte 25 -> Safety factor (from inet  return 127 = “notAvailable”)
                //Byte 26 -> Gas1 max ppO2 Setup (from inet hp inetProp bits 4-0) è a singolo byte) Return 127 = “notAvailable”
                //Byte 27 -> Gas1 O2% Setup (from inet hp inetProp bits 15-12) (è a singolo byte) -> (Return 21 = "Air o4Gas1 fW")
                //Byte 28 -> Gas2 max ppO2 Setup (from inet hp inetProp bits 9-5)  è a singolo byte) Return 127 = “notAvailable”
                //Byte 29 -> Gas2 O2% Setup (from inet hp inetProp bits 20-16)))  è a singolo byte) Return 21 = "Air o 4Gas2 fW")
                //Byte 30-31 -> Ultimo azzeramento manometro (from hp)
                //Byte 32 -> Ultimo indice di tossicità intervallo super (stored as uint8)
                //Byte 33 -> Rgbn code (from inet)  singolo byte Return 0 = “notAvailable”
                //Byte 34 -> Rgbn pMax (from inet) = pressione calcolata all'inizio dell'immersione - singlebyte

                Mode = buffer.LEndTo<byte>(22);
                StopMode = buffer.LEndTo<bool>(23);
                Altitude = buffer.LEndTo<byte>(24);
                SafetyFactor = buffer.LEndTo<byte>(25);
                Gas1PPO2Max = buffer.LEndTo<byte>(26);
                Gas1O2Perc = buffer.LEndTo<byte>(27);
                Gas2PPO2Max = buffer.LEndTo<byte>(28);
                Gas2O2Perc = buffer.LEndTo<byte>(29);
                Autozero = buffer.LEndTo<ushort>(30);
                CnsStart = buffer.LEndTo<byte>(32);
                RgbnEnne = buffer.LEndTo<byte>(33);
                RgbnPMaxLastDive = buffer.LEndTo<byte>(34);

                //Intervallo info in range 35-42
                //Bytes 35-36 -> Surface interval (minutes), da calcolare con dateStart e dateEnd XHP e tipo altitude
                SurfaceTime = new TimeSpan(0, buffer.LEndTo<ushort>(35), 0);
                //Byte 37 - 40 -> Tissue1 (scalati e aggiornati) 4 byte - stored as uint32
                //Byte 41 - 44 -> Tissue2 (scalati e aggiornati)
                //Byte 45 - 48 -> Tissue3 (scalati e aggiornati)
                //Byte 49 - 52 -> Tissue4 (scalati e aggiornati)
                //Byte 53 - 56 -> Tissue5 (scalati e aggiornati)
                //Byte 57 - 60 -> Tissue6 (scalati e aggiornati)
                //Byte 61 - 64 -> Tissue7 (scalati e aggiornati)
                //Byte 65 - 68 -> Tissue8 (scalati e aggiornati)
                //Byte 69 - 72 -> Tissue9 (scalati e aggiornati)

                Tissue1 = buffer.LEndTo<UInt32>(37);
                // Each tissue value is 4 bytes, so TissueN starts at 37 + 4·(N−1): Tissue2 at 41,
                // Tissue9 at 69, ending at byte 72 just before MaxDepth at 73.
                Tissue2 = buffer.LEndTo<UInt32>(41);
                Tissue3 = buffer.LEndTo<UInt32>(45);
                Tissue4 = buffer.LEndTo<UInt32>(49);
                Tissue5 = buffer.LEndTo<UInt32>(53);
                Tissue6 = buffer.LEndTo<UInt32>(57);
                Tissue7 = buffer.LEndTo<UInt32>(61);
                Tissue8 = buffer.LEndTo<UInt32>(65);
                Tissue9 = buffer.LEndTo<UInt32>(69);

                //Info finali del profilo

                //Byte 73-74 -> Max depth (m / 10)
                //Byte 75-76 -> Average depth (m / 10)
                //Temperatura non nei tessuti (vedi profilo)
                //Byte 77-78 -> Min temperature in C (1=0.1°C)
                //Byte        79 -> Max speed lvl
                //Byte         80 -> Decoed dive - casistiche per non generare dato cns/Adt in Cloud
                //Byte         81 -> Deco Stop temp violation
                //Byte         82 -> Deco Stop violation
                //Byte         83 -> Max ppO2 violation
                //Byte         84 -> Deep stop enabled
                //Byte         85 -> Cns_end (inizio immersione successiva)  singolo Byte pescare da tox stored cosa stored come double
                //Byte         86->  Start speed factor alarm status
                //Byte         87 -> Empty Reserved
                //Byte         88 -> Empty Reserved
                //Byte         89 -> Empty Reserved


                MaxDepth = buffer.LEndTo<UInt16>(73);
                // MaxDepth and AverageDepth keep the raw stored value; no unit conversion is
                // applied here.
                AverageDepth = buffer.LEndTo<UInt16>(75);
                // Signed 16-bit value in tenths of a degree: raw 235 gives 23.5 °C, raw −15 gives
                // −1.5 °C.
                MinTemperature = buffer.LEndTo<Int16>(77) / 10f; //10 == 1°C
                MaxSpeedLvl = buffer.LEndTo<byte>(79);
                DecoDive = buffer.LEndTo<bool>(80);
                DecoStopTempViolation = buffer.LEndTo<bool>(81);
                DecoStopViolation = buffer.LEndTo<bool>(82);
                MaxPPO2Violation = buffer.LEndTo<bool>(83);
                DeepStopEnable = buffer.LEndTo<bool>(84);
                CnsEnd = buffer.LEndTo<byte>(85);
                // Bytes 87–89 are not read in this layout. The CRC follows at 90–91, the last two
                // of the 92 bytes.
                StartSpeedFactorAlarmStatus = buffer.LEndTo<bool>(86);

                //Byte        90-91 -> CRC16
                Crc = buffer.LEndTo<UInt16>(90);
            }
            catch (Exception)
            {
                // The inner exception is dropped; only the HeaderFormatException type reaches the
                // caller.
                throw new HeaderFormatException();
            }            
        }

        /// <summary>
        /// Multi-line dump with one "\n"-terminated line per field, in header order. Durations
        /// print as TotalMinutes, so fractions such as 45.5 can appear. Dates follow the current
        /// culture.
        /// </summary>
        public override string ToString()
        {
            string output = "";
            output += string.Format("Id: {0} \n", Id);
            output += string.Format("Profile Add: {0} - {1} \n", ProfileStartAddress, ProfileEndAddress);
            output += string.Format("Sample Nr: {0} \n", ProfileSampleNumber);
            output += string.Format("Inizio: {0} \n", DateStart.ToString());
            output += string.Format("Fine: {0} \n", DateEnd.ToString());
            output += string.Format("Durata (Min): {0} \n", DiveTime.TotalMinutes);
            output += string.Format("Modalità: {0} \n", Mode);
            output += string.Format("Stop Mode: {0} \n", StopMode);
            output += string.Format("Altitudine: {0} \n", Altitude);
            output += string.Format("Safety Factor: {0} \n", SafetyFactor);
            output += string.Format("Gas1 PPO2 Max: {0} \n", Gas1PPO2Max);
            output += string.Format("Gas1 O2%: {0} \n", Gas1O2Perc);
            output += string.Format("Gas2 PPO2 Max: {0} \n", Gas2PPO2Max);
            output += string.Format("Gas2 O2%: {0} \n", Gas2O2Perc);
            output += string.Format("Autozero: {0} \n", Autozero);
            output += string.Format("Cns Start: {0} \n", CnsStart);
            output += string.Format("Rgbn-Enne: {0} \n", RgbnEnne);
            output += string.Format("Rgbn - PMax LastDive: {0} \n", RgbnPMaxLastDive);
            output += string.Format("Surface Time: {0} \n", SurfaceTime.TotalMinutes);
            output += string.Format("Tessuti: {0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8} \n", Tissue1, Tissue2, Tissue3, Tissue4, Tissue5, Tissue6, Tissue7, Tissue8, Tissue9);
            output += string.Format("Max Depth: {0} \n", MaxDepth);
            output += string.Format("Average Depth: {0} \n", AverageDepth);
            output += string.Format("Min Temperature: {0} \n", MinTemperature);
            output += string.Format("Max Speed Lvl: {0} \n", MaxSpeedLvl);
            output += string.Format("Deco Dive: {0} \n", DecoDive);
            output += string.Format("Deco Stop Temp Violation: {0} \n", DecoStopTempViolation);
            output += string.Format("Deco Stop Violation: {0} \n", DecoStopViolation);
            output += string.Format("Max PPO2 Violation: {0} \n", MaxPPO2Violation);
            output += string.Format("Deep Stop Enable: {0} \n", DeepStopEnable);
            output += string.Format("CNS End: {0} \n", CnsEnd);
            output += string.Format("Start Speed Factor Alarm Status: {0} \n", StartSpeedFactorAlarmStatus);
            output += string.Format("CRC: {0} \n", Crc);
            return output;
        }
    }    
}

using System;
using System.Collections.Generic;
using System.Linq;

namespace Evbetro.IrdaApi.MinProt
{
    /// <summary>
    /// Frame MIN.
    /// <pre>
    /// 0xAA 0xAA 0xAA | LEN | CMD | PAYLOAD[LEN] | CHK_HI | CHK_LO | 0x55
    /// </pre>
    /// LEN = lunghezza del payload (0..15). Checksum Fletcher-16 su LEN, CMD e PAYLOAD: CHK_HI = s2, CHK_LO = s1.
    /// Sul filo, dopo lo start, ogni due 0xAA consecutivi segue un byte di stuffing 0x55 (tolto da MinProtocol in ricezione).
    /// </summary>
    public class MinProtFrame
    {
        /// <summary>
        /// Comando contenuto nel frame
        /// </summary>
        private MinProtCommand command;

        /// <summary>
        /// Rejecting at construction keeps LEN within the 0..15 range the receiver accepts. Nothing
        /// is sent for an oversized payload.
        /// </summary>
        public MinProtFrame(MinProtCommand command)
        {
            if (command.Payload.Length > MinProtocol.PAYLOAD_MAX_LEN)
                throw new ArgumentException("Payload troppo lungo");
            this.command = command;
        }

        /// <summary>
        /// Frame ricevuto: i tre byte di start seguiti dal corpo senza byte di stuffing
        /// </summary>
        /// <param name="raw">Frame ricevuto</param>
        /// <exception cref="ArgumentException">Start, lunghezza, checksum o carattere di fine errati</exception>
        public MinProtFrame(byte[] raw)
        {
            // Start, LEN, CMD, payload, two checksum bytes and END make len + 8 bytes, e.g. 8 for
            // an empty payload. A buffer too short to hold LEN gets -1 and is rejected.
            int len = (raw.Length > MinProtocol.CONTROL_POSITION) ? raw[MinProtocol.CONTROL_POSITION] : -1;
            if (len < 0 || len > MinProtocol.PAYLOAD_MAX_LEN || raw.Length != len + 8
                || raw.Take(MinProtocol.NUMBER_START_CHAR).Any(b => b != MinProtocol.START_CHAR))
                throw new ArgumentException("Frame MIN non valido");

            // The checksum covers len + 2 bytes (LEN, CMD, payload). CHK_HI sits at len + 5,
            // CHK_LO at len + 6 and END at len + 7.
            ushort checksum = Checksum(raw.Skip(MinProtocol.CONTROL_POSITION).Take(len + 2));
            if (raw[len + 5] != (checksum >> 8) || raw[len + 6] != (checksum & 0xFF) || raw[len + 7] != MinProtocol.END_CHAR)
                throw new ArgumentException("Frame MIN non valido");

            command = new MinProtCommand(raw[MinProtocol.COMMAND_POSITION], raw.Skip(MinProtocol.PAYLOAD_POSITION).Take(len).ToArray());
        }

        public MinProtCommand GetCommand()
        {
            return command;
        }

        /// <summary>
        /// Frame da inviare, con start e byte stuffing
        /// </summary>
        public byte[] FrameSerialize()
        {
            // The checksum is taken before CHK and END are appended, which matches what the
            // receiver sums.
            List<byte> body = new List<byte>();
            body.Add((byte)command.Payload.Length);
            body.Add(command.Command);
            body.AddRange(command.Payload);
            ushort checksum = Checksum(body);
            body.Add((byte)(checksum >> 8));
            body.Add((byte)checksum);
            body.Add(MinProtocol.END_CHAR);

            List<byte> frame = new List<byte>();
            for (int i = 0; i < MinProtocol.NUMBER_START_CHAR; i++)
                frame.Add(MinProtocol.START_CHAR);
            // Only the body is stuffed. After two consecutive 0xAA a 0x55 is inserted and the
            // count restarts, so AA AA AA becomes AA AA 55 AA and three 0xAA never appear inside
            // the body.
            int startCount = 0;
            foreach (byte b in body)
            {
                frame.Add(b);
                startCount = (b == MinProtocol.START_CHAR) ? startCount + 1 : 0;
                if (startCount == 2)
                {
                    frame.Add(MinProtocol.STUFF_CHAR);
                    startCount = 0;
                }
            }
            return frame.ToArray();
        }

        /// <summary>
        /// Fletcher-16: byte alto s2, byte basso s1
        /// </summary>
        private static ushort Checksum(IEnumerable<byte> data)
        {
            // Both sums stay below 255, so each fits in one byte. For example, bytes 1, 2 give s1
            // = 3, s2 = 4 and a result of 0x0403.
            int s1 = 0, s2 = 0;
            foreach (byte b in data)
            {
                s1 = (s1 + b) % 255;
                s2 = (s2 + s1) % 255;
            }
            return (ushort)((s2 << 8) | s1);
        }
    }
}

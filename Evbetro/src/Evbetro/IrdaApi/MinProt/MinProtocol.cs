using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using UnityEngine;

namespace Evbetro.IrdaApi.MinProt
{
    /// <summary>
    /// Protezione: BYTE_STUFFING (0xAA)(0x55).
    /// </summary>
    public class MinProtocol : IDisposable
    {
        /// <summary>
        /// Frame ACK_COMMAND.
        /// </summary>
        public const byte ACK = 0x21;

        /// <summary>
        /// Frame NACK_COMMAND.
        /// </summary>
        public const byte NACK = 0x3F;

        /// <summary>
        /// Byte che indica l'inizio di un comando
        /// </summary>
        internal const byte START_CHAR = 0xAA;

        /// <summary>
        /// Numero di byte che indicano l'inizio comando
        /// </summary>
        internal const int NUMBER_START_CHAR = 3;

        /// <summary>
        /// Byte Stuffing
        /// </summary>
        internal const byte STUFF_CHAR = 0x55;

        /// <summary>
        /// Carattere di fine comando
        /// </summary>
        internal const byte END_CHAR = 0x55;

        /// <summary>
        /// Lunghezza massima del payload
        /// </summary>
        internal const int PAYLOAD_MAX_LEN = 15;

        /// <summary>
        /// Posizione del byte di Controllo all'interno del buffer (escluso Start e Byte Stuffing)
        /// </summary>
        internal const int CONTROL_POSITION = NUMBER_START_CHAR + 0;

        /// <summary>
        /// Posizione del byte di Comando all'interno del buffer (escluso Start e Byte Stuffing)
        /// </summary>
        internal const int COMMAND_POSITION = NUMBER_START_CHAR + 1;

        /// <summary>
        /// Posizione del byte di payload all'interno del buffer (escluso Start e Byte Stuffing)
        /// </summary>
        internal const int PAYLOAD_POSITION = NUMBER_START_CHAR + 2;

        /// <summary>
        /// Porta seriale
        /// </summary>
        private SerialPort port = null;

        /// <summary>
        /// Stato Ricezione
        /// </summary>
        private rxCommandStatus rxStatus;

        /// <summary>
        /// Conta la presenza di byte stuffing
        /// </summary>
        private int byteStuffCount;

        /// <summary>
        /// Numero di errori in ricezione
        /// </summary>
        public int ErrorReceive 
        { get; private set; }

        /// <summary>
        /// Numero di frame in Ricezione
        /// </summary>
        public int FrameReceive 
        { get; private set; }

        /// <summary>
        /// Numero di bytes ricevuti
        /// </summary>
        public int ByteReceive 
        { get; private set; }

        /// <summary>
        /// Numero di frame inviati
        /// </summary>
        public int FrameSend 
        { get; private set; }

        /// <summary>
        /// Numero di bytes inviati
        /// </summary>
        public int ByteSend 
        { get; private set; }

        /// <summary>
        /// True se in ricezione
        /// </summary>
        public bool ReceiveStatus
        { get; private set; }

        /// <summary>
        /// Buffer di ricezione dei caratteri
        /// </summary>
        List<byte> rxBuffer = new List<byte>();

        /// <summary>
        /// Evento generato per la ricezione dei comandi
        /// </summary>
        public event EventHandler<CommandReceiveEventArg> CommandReceived;

        /// <summary>
        /// Reception is not enabled here. ReceiveEnable(true) must be called before any frame can
        /// be parsed.
        /// </summary>
        public MinProtocol(SerialPort port)
        {
            this.port = port;
        }

        /// <summary>
        /// Opens the port if needed and starts parsing before the handler is attached.
        /// ReceiveEnable catches its own exceptions, so a failed open marks the device lost here
        /// instead of throwing.
        /// </summary>
        public MinProtocol(SerialPort port, EventHandler<CommandReceiveEventArg> commandReceive)
        {
            this.port = port;
            this.ReceiveEnable(true);
            this.CommandReceived += commandReceive;
        }
        /// <summary>
        /// Invia il comando
        /// </summary>
        /// <param name="command">Comando da inviare</param>
        public void Send(MinProtCommand command)
        {
            // This open and DTR low-high-low pulse with pauses is the same as in ReceiveEnable, so
            // keep the two sequences in step. Unlike ReceiveEnable, exceptions from Open are not
            // caught here.
            if (!port.IsOpen)
            {
                if(Globals.isDebug) Debug.Log("La porta era chiusa. La riapro. Send");
                port.Open();
                port.DtrEnable = false;
                Thread.Sleep(10);
                port.DtrEnable = true;
                Thread.Sleep(10);
                port.DtrEnable = false;
                Thread.Sleep(50);
            }
             // Throws ArgumentException for a payload over PAYLOAD_MAX_LEN before anything is
             // written or counted.
             MinProtFrame frame = new MinProtFrame(command);
            // attendo che esca quanto scritto prima (il frame precedente), senza scartarlo
            port.BaseStream.Flush();
            byte[] serframe = frame.FrameSerialize();
            // Counted before Write, so a frame whose write throws is still counted. ByteSend
            // includes the start and stuffing bytes.
            this.FrameSend++;
            this.ByteSend += serframe.Length;
            port.Write(serframe,0,serframe.Length);
            if(Globals.isDebug) Debug.Log("SEND --- serial port: " + port.IsOpen + " - buffer: "+ BitConverter.ToString(serframe));
        }
        /// <summary>
        /// Abilita/Disabilita la ricezione
        /// </summary>
        /// <param name="enable">True per abilitare la ricezione</param>
        public void ReceiveEnable(bool enable)
        {
            // Any exception while opening or discarding is reported as a lost device. In that case
            // the parser state may be only partly reset.
            try
            {
                if (enable)
                {
                    if (!port.IsOpen)
                    {
                        if (Globals.isDebug) Debug.Log("La porta era chiusa. La riapro. ReceiveEnable");
                        port.Open();
                        port.DtrEnable = false;
                        Thread.Sleep(10);
                        port.DtrEnable = true;
                        Thread.Sleep(10);
                        port.DtrEnable = false;
                        Thread.Sleep(50);
                    }
                    //svuoto il buffer
                    port.DiscardInBuffer();
                    // The parser restarts after the discard, so no stale bytes or half frame carry
                    // into the new session.
                    rxStatus = rxCommandStatus.WaitStart;
                    byteStuffCount = 0;
                    rxBuffer.Clear();
                    ReceiveStatus = true;
                    UnitySerialPort.SerialDataParseEvent += port_DataReceived;
            }
            else
            {
                    ReceiveStatus = false;
                    UnitySerialPort.SerialDataParseEvent -= port_DataReceived;
            }
        }
         catch(Exception)
        {
            DeviceLost();
        }
    }
        /// <summary>
        /// Clears Globals.DeviceFound and reads IRDAManager.Instance, discarding the value.
        /// </summary>
        private void DeviceLost()
        {
            Globals.DeviceFound = false;
            var t = IRDAManager.Instance;
        }
      
        /// <summary>
        /// Azzera le statistiche di ricezione e invio
        /// </summary>
        public void ResetStat()
        {
            // Only the counters are reset. Parser state and ReceiveStatus are untouched.
            this.ErrorReceive = 0;
            this.FrameReceive = 0;
            this.ByteReceive = 0;
            this.FrameSend = 0;
            this.ByteSend = 0;
        }

        /// <summary>
        /// Evento chiamato da SerialPort per la ricezione di byte
        /// </summary>
        /// <param name="sender">oggetto chiamante</param>
        /// <param name="e">Evento di ricezione byte</param>
        private void port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Reads only what BytesToRead reports now, and later bytes come with the next event.
            // This is the same state machine as the list overload, so keep both in step.
            int n = port.BytesToRead;
            byte[] buffer = new byte[n];
            port.Read(buffer, 0, n);
            // Counts every byte read, including start bytes, stuffing and bytes of rejected
            // frames.
            this.ByteReceive += n;

            foreach (byte receivedByte in buffer)
            {
                switch (this.rxStatus)
                {
                    // Any byte other than 0xAA drops the partial start, so AA AA 01 AA AA AA
                    // enters reception only at the sixth byte.
                    case rxCommandStatus.WaitStart:
                        //aspetto i tre byte di start del comando
                        if (receivedByte == START_CHAR)
                            rxBuffer.Add(receivedByte);
                        else
                            rxBuffer.Clear();
                        // Here the buffer holds exactly the three start bytes, so body indexes
                        // line up with CONTROL_POSITION, COMMAND_POSITION and PAYLOAD_POSITION.
                        if (rxBuffer.Count == NUMBER_START_CHAR)
                        {
                            //ricevuti i tre caratteri di start
                            rxStatus = rxCommandStatus.ReceiveCommand;
                            // Must be zero so that the first body byte is always stored.
                            byteStuffCount = 0;
                        }
                        break;
                    // After two stored 0xAA the next byte is skipped without being stored,
                    // mirroring the 0x55 the sender inserts. It does not count toward the length.
                    case rxCommandStatus.ReceiveCommand:
                        //tolgo byte stuffing
                        if (byteStuffCount == 2)
                        {
                            //salto bite stuffing
                            byteStuffCount = 0;
                        }
                        else
                        {
                            // Counts consecutive stored 0xAA. Any other byte resets the count.
                            byteStuffCount = (receivedByte == START_CHAR) ? byteStuffCount + 1 : byteStuffCount = 0;
                            // From here the buffer has at least four bytes, so LEN is checked on
                            // every byte and an oversized LEN is rejected at once. A fourth 0xAA
                            // right after the start reads as LEN 170 and fails.
                            rxBuffer.Add(receivedByte);
                        }
                        //fine bytestuffing

                        //controlli
                        if (rxBuffer[CONTROL_POSITION] > PAYLOAD_MAX_LEN)
                        {
                            //lunghezza troppo grande
                            rxStatus = rxCommandStatus.WaitStart;
                            byteStuffCount = 0;
                            rxBuffer.Clear();
                            // Bytes already buffered are discarded and are not rescanned for a
                            // start.
                            this.ErrorReceive++;
                        }
                        else if (rxBuffer.Count == NUMBER_START_CHAR + rxBuffer[CONTROL_POSITION] + 5)
                        {
                            //ricevuto l'ultimo carattere            
                            try
                            {
                                // The frame is complete at 3 + LEN + 5 unstuffed bytes (LEN, CMD,
                                // payload, two checksum bytes, END), e.g. 10 for LEN 2.
                                // MinProtFrame then rechecks start, checksum and END.
                                MinProtFrame frameReceive = new MinProtFrame(rxBuffer.ToArray());
                                this.FrameReceive++;
                                CommandReceiveEventArg arg = new CommandReceiveEventArg(frameReceive.GetCommand());
                                // The handler runs synchronously on the parsing thread before the
                                // buffer is cleared. An ArgumentException it throws is counted as
                                // a receive error.
                                this.OnCommandReceive(arg); //chiamata evento
                                rxBuffer.Clear();
                                rxStatus = rxCommandStatus.WaitStart;
                                byteStuffCount = 0;
                            }
                            catch (ArgumentException)
                            {
                                // A rejected frame is discarded whole, and a start sequence inside
                                // it is not rescanned.
                                this.ErrorReceive++;
                                rxBuffer.Clear();
                                rxStatus = rxCommandStatus.WaitStart;
                                byteStuffCount = 0;
                            }
                        }
                        //altrimenti continua la ricezione
                        break;
                }
            }
        }

        /// <summary>
        /// Same state machine as the SerialPort overload, fed from an already read byte list. Keep
        /// both in step.
        /// </summary>
        private void port_DataReceived(List<byte> RawData)
        {
            if (Globals.isDebug) { Debug.LogFormat("Data Recieved MinProtocol - " + RawData.Count + " bytes." ); };
            int n = RawData.Count;
            // Counts raw bytes, including start and stuffing.
            this.ByteReceive += n;

            foreach (byte receivedByte in RawData)
            {
                switch (this.rxStatus)
                {
                    case rxCommandStatus.WaitStart:
                        //aspetto i tre byte di start del comando
                        if (receivedByte == START_CHAR)
                            rxBuffer.Add(receivedByte);
                        else
                            rxBuffer.Clear();
                        if (rxBuffer.Count == NUMBER_START_CHAR)
                        {
                            //ricevuti i tre caratteri di start
                            rxStatus = rxCommandStatus.ReceiveCommand;
                            byteStuffCount = 0;
                        }
                        break;
                    case rxCommandStatus.ReceiveCommand:
                        //tolgo byte stuffing
                        if (byteStuffCount == 2)
                        {
                            //salto bite stuffing
                            byteStuffCount = 0;
                        }
                        else
                        {
                            byteStuffCount = (receivedByte == START_CHAR) ? byteStuffCount + 1 : byteStuffCount = 0;
                            rxBuffer.Add(receivedByte);
                        }
                        //fine bytestuffing

                        //controlli
                        if (rxBuffer[CONTROL_POSITION] > PAYLOAD_MAX_LEN)
                        {
                            //lunghezza troppo grande
                            rxStatus = rxCommandStatus.WaitStart;
                            byteStuffCount = 0;
                            rxBuffer.Clear();
                            this.ErrorReceive++;
                        }
                        else if (rxBuffer.Count == NUMBER_START_CHAR + rxBuffer[CONTROL_POSITION] + 5)
                        {
                            //ricevuto l'ultimo carattere
                            try
                            {
                                MinProtFrame frameReceive = new MinProtFrame(rxBuffer.ToArray());
                                this.FrameReceive++;
                                CommandReceiveEventArg arg = new CommandReceiveEventArg(frameReceive.GetCommand());
                                this.OnCommandReceive(arg); //chiamata evento
                                rxBuffer.Clear();
                                rxStatus = rxCommandStatus.WaitStart;
                                byteStuffCount = 0;
                            }
                            catch (ArgumentException)
                            {
                                this.ErrorReceive++;
                                rxBuffer.Clear();
                                rxStatus = rxCommandStatus.WaitStart;
                                byteStuffCount = 0;
                            }
                        }
                        //altrimenti continua la ricezione
                        break;
                }
            }
        }


        /// <summary>
        /// Evento di Comando ricevuto.
        /// </summary>
        /// <param name="e">Argomenti comando ricevuto</param>
        protected virtual void OnCommandReceive(CommandReceiveEventArg e)
        {
            // Copied to a local so that an unsubscribe between the null check and the call cannot
            // make it null.
            var handler = this.CommandReceived;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Stato di ricezione
        /// </summary>
        enum rxCommandStatus
        {
            /// <summary>
            /// Attendo inizio frame
            /// </summary>
            WaitStart,

            /// <summary>
            /// Ricevo il comando
            /// </summary>
            ReceiveCommand,
        }

        /// <summary>
        /// Only unsubscribes from the parse event. The port is neither closed nor disposed here.
        /// </summary>
        public void Dispose()
        {
            UnitySerialPort.SerialDataParseEvent -= port_DataReceived;
        }
    }
}

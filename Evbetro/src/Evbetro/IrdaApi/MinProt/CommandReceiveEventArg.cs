using System;

namespace Evbetro.IrdaApi.MinProt
{
    /// <summary>
    /// Argomenti dell'evento di comando ricevuto
    /// </summary>
    public class CommandReceiveEventArg : EventArgs
    {
        /// <summary>
        /// Comando ricevuto
        /// </summary>
        public MinProtCommand FrameCommand { get; private set; }

        /// <summary>
        /// Handlers receive the same command object that the decoded frame holds.
        /// </summary>
        public CommandReceiveEventArg(MinProtCommand frameCommand)
        {
            FrameCommand = frameCommand;
        }
    }
}

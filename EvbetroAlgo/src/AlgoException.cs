using System;

namespace Evbetro.Algo
{
    /// <summary>
    /// Errore di calcolo dell'algoritmo
    /// </summary>
    public class AlgoException : Exception
    {
        /// <summary>
        /// Thrown by AlgoManager when the deco level would go past its maximum.
        /// </summary>
        public AlgoException(string message) : base(message)
        {
        }
    }
}

namespace Evbetro
{
    /// <summary>
    /// Un tuffo di una sessione di apnea: indici di inizio e fine nel profilo della sessione
    /// </summary>
    public class Tuffo
    {
        /// <summary>
        /// Both indices default to 0 and are never set by the constructor.
        /// </summary>
        public int mnStartIndex;
        public int mnEndIndex;

        /// <param name="numero">Numero del tuffo nella sessione</param>
        public Tuffo(int numero)
        {
        }
    }
}

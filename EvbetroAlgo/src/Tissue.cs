namespace Evbetro.Algo
{
    /// <summary>
    /// Tessuto (compartimento) dell'algoritmo
    /// </summary>
    public class Tissue
    {
        /// <summary>
        /// Tensione di N2 nel tessuto, in mbar
        /// </summary>
        public double TissuePressure { get; set; }
    }
}

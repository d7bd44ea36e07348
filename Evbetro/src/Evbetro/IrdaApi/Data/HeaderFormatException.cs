using System;

namespace Evbetro.IrdaApi.Data
{
    /// <summary>
    /// Header non valido (lunghezza o contenuto)
    /// </summary>
    public class HeaderFormatException : Exception
    {
    }
}

using System;

namespace Evbetro.IrdaApi.Data
{
    /// <summary>
    /// Frame del profilo non valido
    /// </summary>
    public class FrameFormatException : Exception
    {
    }
}

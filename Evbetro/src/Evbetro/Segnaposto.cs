// Namespace importati con using dai file del progetto ma senza tipi propri:
// un tipo interno ciascuno perché la direttiva using compili.

namespace Evbetro.IrdaApi.Utils
{
    /// <summary>
    /// Intentionally empty.
    /// </summary>
    internal static class Segnaposto
    {
    }
}

namespace Evbetro.Log
{
    internal static class Segnaposto
    {
    }
}

namespace Evbetro.BLE
{
    internal static class Segnaposto
    {
    }
}

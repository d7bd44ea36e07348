// Stand-in dello spazio dei nomi UnityNameSpace (degli asset): GUIManager lo importa senza usarne niente.
namespace UnityNameSpace
{
    internal static class Segnaposto
    {
    }
}

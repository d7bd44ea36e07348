// Stand-in dello spazio dei nomi ZF (ZenFulcrum): GUIManager lo importa senza usarne niente.
namespace ZF
{
    internal static class Segnaposto
    {
    }
}

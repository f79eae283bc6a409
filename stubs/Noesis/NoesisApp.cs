// Stand-in for NoesisGUI's application namespace (not the real library): the views import
// NoesisApp but use nothing from it, so it only has to exist.
namespace NoesisApp
{
    internal static class NamespacePlaceholder
    {
    }
}

// Stand-in for the Unity engine API (not Unity itself): the UnityEngine.UI namespace, which the
// app only imports. C# has no empty namespaces in an assembly, so one internal placeholder type
// makes it exist.
namespace UnityEngine.UI
{
    internal static class NamespacePlaceholder
    {
    }
}

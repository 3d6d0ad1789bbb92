// Stand-in for the UnityEngine.UI.Extensions namespace (a UI add-on library): the scripts only import it;
// one empty placeholder type makes it exist.
namespace UnityEngine.UI.Extensions
{
    public static class ExtensionsPlaceholder
    {
    }
}

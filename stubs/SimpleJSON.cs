// Stand-in for the SimpleJSON library. src/ only imports the namespace (`using SimpleJSON;` in the
// Ad*.cs and UnityAds.cs files) and calls nothing from it, so this file only makes the namespace
// exist.
namespace SimpleJSON
{
    // Placeholder: a namespace is only known to a using directive if it holds at least one type.
    // Nothing in src/ uses it.
    internal static class SimpleJsonNamespacePlaceholder
    {
    }
}

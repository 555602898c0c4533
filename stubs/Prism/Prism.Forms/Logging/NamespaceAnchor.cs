// Stand-in for Prism (Prism.Forms), written from this app's callers: JobDetailPageViewModel
// imports Prism.Logging but uses nothing from it; this type only makes the namespace exist.
namespace Prism.Logging
{
    internal static class NamespaceAnchor
    {
    }
}

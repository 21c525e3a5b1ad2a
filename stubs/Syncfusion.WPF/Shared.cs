// Stand-in for the namespace Syncfusion.Windows.Shared (Syncfusion.Shared.WPF, paid, not served). The app names it in
// using directives only and uses none of its types; this holder lets those directives compile.
namespace Syncfusion.Windows.Shared
{
    internal static class NamespaceHolder
    {
    }
}

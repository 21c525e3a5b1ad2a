// Namespaces that App.xaml.cs imports. Nothing in them is used; each holds one small type so
// that the namespace exists.

namespace Spi4000App.Other
{
    /// <summary>
    /// The program's other classes are in namespace Spi4000App.
    /// </summary>
    public static class OtherClasses
    {
    }
}

namespace Spi4000App.UI.Curves
{
    /// <summary>
    /// The curve classes (CurveHelper, CurveLibrary, BreakerGraph) are in namespace Spi4000App.
    /// </summary>
    public static class CurveClasses
    {
    }
}

// Stand-in for Xamarin.Mac's CoreGraphics and ObjCRuntime namespaces (the Mac host, not to be
// had here): the geometry types the UI code names.
namespace CoreGraphics
{
    public struct CGPoint
    {
        public CGPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }

    public struct CGRect
    {
        public CGRect(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }
}

namespace ObjCRuntime
{
    /// <summary>CustomButtonRenderer imports this namespace; it uses nothing from it.</summary>
    public static class Runtime
    {
    }
}

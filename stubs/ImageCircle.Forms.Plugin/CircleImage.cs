// Stand-in for the ImageCircle.Forms.Plugin package (not served here): only the members this app calls.
using Xamarin.Forms;

namespace ImageCircle.Forms.Plugin.Abstractions
{
    /// <summary>
    /// An Image drawn clipped to a circle on a phone. The app sets only Image's own properties
    /// (Source, Aspect, sizes, layout options) on it, so it adds nothing to Image here.
    /// </summary>
    public class CircleImage : Image
    {
    }
}

namespace ImageCircle.Forms
{
    // The app has `using ImageCircle.Forms;`; this keeps that namespace present in the assembly.
    internal static class NamespacePlaceholder
    {
    }
}

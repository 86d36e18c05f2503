// Stand-in for ImageCircle.Forms.Plugin.Abstractions (not served by NuGet here): CircleImage is a plain Image for the text screen.
using Xamarin.Forms;

namespace ImageCircle.Forms.Plugin.Abstractions
{
    public class CircleImage : Image
    {
    }
}

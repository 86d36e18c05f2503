using System;
using DorteFen.Utils;

[assembly: Xamarin.Forms.Dependency(typeof(DorteFen.Droid.NativeHelper))]
namespace DorteFen.Droid
{
    public class NativeHelper : INativeHelper
    {
        /// <summary>The screen shows the status bar's colour as a line.</summary>
        public void SetStatusBarColor(int r, int g, int b)
        {
            Console.WriteLine($"status bar: {r},{g},{b}");
        }
    }
}

// Stand-in for Android launching the app: the MainLauncher activity is created and started, then the screen reads commands from standard input.
using System;
using System.Text;
using Xamarin.Forms.Platform.Android;

namespace DorteFen.Launcher
{
    static class Program
    {
        static void Main()
        {
            Console.OutputEncoding = Encoding.UTF8;
            Screen.Start(Screen.FindMainLauncher());
            Screen.RunLoop(Console.In);
            Screen.Stop();
        }
    }
}

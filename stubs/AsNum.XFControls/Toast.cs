// Stand-in for AsNum.XFControls.Services.IToast and its platform toast (not served by NuGet here): the toast is one screen line, `toast: <msg>`.
using System;

[assembly: Xamarin.Forms.Dependency(typeof(AsNum.XFControls.Services.Toast))]

namespace AsNum.XFControls.Services
{
    public interface IToast
    {
        void Show(string msg);
        void Show(string msg, bool longDuration);
    }

    public class Toast : IToast
    {
        public void Show(string msg) => Console.WriteLine("toast: " + msg);

        public void Show(string msg, bool longDuration) => Show(msg);
    }
}

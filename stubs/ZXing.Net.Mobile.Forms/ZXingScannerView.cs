// Stand-in for ZXing.Net.Mobile.Forms (not served by NuGet here): the camera view; the screen's `scan <text>` hands it a decoded ZXing.Result through RaiseScanResult; the torch shows as a `torch: on|off` line.
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerView : View
    {
        public delegate void ScanResultDelegate(Result result);

        public static readonly BindableProperty IsScanningProperty =
            BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false);

        public static readonly BindableProperty IsAnalyzingProperty =
            BindableProperty.Create(nameof(IsAnalyzing), typeof(bool), typeof(ZXingScannerView), true);

        public static readonly BindableProperty IsTorchOnProperty =
            BindableProperty.Create(nameof(IsTorchOn), typeof(bool), typeof(ZXingScannerView), false,
                propertyChanged: (b, o, n) => System.Console.WriteLine("torch: " + ((bool)n ? "on" : "off")));

        public event ScanResultDelegate OnScanResult;

        public bool IsScanning
        {
            get => (bool)GetValue(IsScanningProperty);
            set => SetValue(IsScanningProperty, value);
        }

        public bool IsAnalyzing
        {
            get => (bool)GetValue(IsAnalyzingProperty);
            set => SetValue(IsAnalyzingProperty, value);
        }

        public bool IsTorchOn
        {
            get => (bool)GetValue(IsTorchOnProperty);
            set => SetValue(IsTorchOnProperty, value);
        }

        /// <summary>A code was decoded: handed to OnScanResult while the view is analysing.</summary>
        public void RaiseScanResult(Result result)
        {
            if (IsAnalyzing)
                OnScanResult?.Invoke(result);
        }
    }
}

// Stand-in for LeoJHarris EnhancedEntry (not served by NuGet here): an Entry with the border and padding settings the XAML sets.
using Xamarin.Forms;

namespace LeoJHarris.EnhancedEntry.Plugin.Abstractions
{
    public class EnhancedEntry : Entry
    {
        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(EnhancedEntry), Color.Default);

        public static readonly BindableProperty BorderWidthProperty =
            BindableProperty.Create(nameof(BorderWidth), typeof(int), typeof(EnhancedEntry), 1);

        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(double), typeof(EnhancedEntry), 0d);

        public static readonly BindableProperty TopBottomPaddingProperty =
            BindableProperty.Create(nameof(TopBottomPadding), typeof(int), typeof(EnhancedEntry), 0);

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        public int BorderWidth
        {
            get => (int)GetValue(BorderWidthProperty);
            set => SetValue(BorderWidthProperty, value);
        }

        public double CornerRadius
        {
            get => (double)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public int TopBottomPadding
        {
            get => (int)GetValue(TopBottomPaddingProperty);
            set => SetValue(TopBottomPaddingProperty, value);
        }
    }
}

// Stand-in for AsNum.XFControls (not served by NuGet here): Border, CheckBox, CircleBox, DataPicker, Marquee and Flip, built from plain Forms views.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Globalization;
using Xamarin.Forms;

namespace AsNum.XFControls
{
    /// <summary>A ContentView with an outline: Stroke colour, StrokeThickness and CornerRadius.</summary>
    public class Border : ContentView
    {
        /// <summary>
        /// Stroke, StrokeThickness and CornerRadius are only stored as bindable properties in this
        /// stub, and nothing here reads them, so no outline is drawn and corners are not rounded,
        /// unlike the library's Border, which draws them.
        /// </summary>
        public static readonly BindableProperty StrokeProperty =
            BindableProperty.Create(nameof(Stroke), typeof(Color), typeof(Border), Color.Default);

        public static readonly BindableProperty StrokeThicknessProperty =
            BindableProperty.Create(nameof(StrokeThickness), typeof(Thickness), typeof(Border), default(Thickness));

        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(CornerRadius), typeof(Border), default(CornerRadius));

        public Color Stroke
        {
            get => (Color)GetValue(StrokeProperty);
            set => SetValue(StrokeProperty, value);
        }

        public Thickness StrokeThickness
        {
            get => (Thickness)GetValue(StrokeThicknessProperty);
            set => SetValue(StrokeThicknessProperty, value);
        }

        [TypeConverter(typeof(CornerRadiusConverter))]
        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }
    }

    /// <summary>Reads "r" (all corners) or "topLeft,topRight,bottomLeft,bottomRight" into a CornerRadius.</summary>
    public class CornerRadiusConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return default(CornerRadius);
            var parts = value.Split(',');
            var v = new double[parts.Length];
            for (int i = 0; i < parts.Length; i++)
                v[i] = double.Parse(parts[i].Trim(), NumberStyles.Number, CultureInfo.InvariantCulture);
            if (v.Length == 1)
                return new CornerRadius(v[0]);
            if (v.Length == 4)
                return new CornerRadius(v[0], v[1], v[2], v[3]);
            throw new InvalidOperationException($"Cannot convert \"{value}\" into {typeof(CornerRadius)}");
        }
    }

    /// <summary>
    /// An Image showing OnImg when Checked, else OffImg; a tap toggles Checked. CheckChanged is raised
    /// whenever Checked changes, except for changes made while a CheckChanged handler is running (so
    /// handlers that set other boxes do not bounce events back and forth).
    /// </summary>
    public class CheckBox : Image
    {
        static int raising;

        public static readonly BindableProperty CheckedProperty =
            BindableProperty.Create(nameof(Checked), typeof(bool), typeof(CheckBox), false, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((CheckBox)b).OnCheckedChanged());

        public static readonly BindableProperty OnImgProperty =
            BindableProperty.Create(nameof(OnImg), typeof(ImageSource), typeof(CheckBox), null,
                propertyChanged: (b, o, n) => ((CheckBox)b).UpdateImage());

        public static readonly BindableProperty OffImgProperty =
            BindableProperty.Create(nameof(OffImg), typeof(ImageSource), typeof(CheckBox), null,
                propertyChanged: (b, o, n) => ((CheckBox)b).UpdateImage());

        public static readonly BindableProperty SizeProperty =
            BindableProperty.Create(nameof(Size), typeof(double), typeof(CheckBox), -1d,
                propertyChanged: (b, o, n) => { var c = (CheckBox)b; c.WidthRequest = c.HeightRequest = (double)n; });

        public event EventHandler CheckChanged;

        public CheckBox()
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => Checked = !Checked;
            GestureRecognizers.Add(tap);
        }

        public bool Checked
        {
            get => (bool)GetValue(CheckedProperty);
            set => SetValue(CheckedProperty, value);
        }

        public ImageSource OnImg
        {
            get => (ImageSource)GetValue(OnImgProperty);
            set => SetValue(OnImgProperty, value);
        }

        public ImageSource OffImg
        {
            get => (ImageSource)GetValue(OffImgProperty);
            set => SetValue(OffImgProperty, value);
        }

        public double Size
        {
            get => (double)GetValue(SizeProperty);
            set => SetValue(SizeProperty, value);
        }

        void UpdateImage() => Source = Checked ? OnImg : OffImg;

        void OnCheckedChanged()
        {
            UpdateImage();
            if (raising > 0)
                return;
            raising++;
            try { CheckChanged?.Invoke(this, EventArgs.Empty); }
            finally { raising--; }
        }
    }

    /// <summary>A round dot: a BoxView of diameter 2 * Radius.</summary>
    public class CircleBox : BoxView
    {
        public static readonly BindableProperty RadiusProperty =
            BindableProperty.Create(nameof(Radius), typeof(double), typeof(CircleBox), 0d,
                propertyChanged: (b, o, n) =>
                {
                    var c = (CircleBox)b;
                    var r = (double)n;
                    c.WidthRequest = c.HeightRequest = 2 * r;
                    c.CornerRadius = new CornerRadius(r);
                });

        public double Radius
        {
            get => (double)GetValue(RadiusProperty);
            set => SetValue(RadiusProperty, value);
        }
    }

    /// <summary>A picker wheel: a Forms Picker whose rows show the DisplayPath property of each item.</summary>
    public class DataPicker : Picker
    {
        public static readonly BindableProperty DisplayPathProperty =
            BindableProperty.Create(nameof(DisplayPath), typeof(string), typeof(DataPicker), null,
                propertyChanged: (b, o, n) =>
                    ((DataPicker)b).ItemDisplayBinding = string.IsNullOrEmpty((string)n) ? null : new Binding((string)n));

        public static readonly BindableProperty DividerColorProperty =
            BindableProperty.Create(nameof(DividerColor), typeof(Color), typeof(DataPicker), Color.Default);

        public string DisplayPath
        {
            get => (string)GetValue(DisplayPathProperty);
            set => SetValue(DisplayPathProperty, value);
        }

        public Color DividerColor
        {
            get => (Color)GetValue(DividerColorProperty);
            set => SetValue(DividerColorProperty, value);
        }
    }

    /// <summary>Scrolling banner; the text screen shows its Content as it is.</summary>
    public class Marquee : ContentView
    {
    }

    /// <summary>
    /// Slide show: one view per item of ItemsSource, made from ItemTemplate with the item as its
    /// BindingContext, laid out in a row (the text screen lists every slide, so AutoPlay and Interval
    /// are kept but move nothing).
    /// </summary>
    public class Flip : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(Flip), null,
                propertyChanged: (b, o, n) => ((Flip)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(Flip), null,
                propertyChanged: (b, o, n) => ((Flip)b).Rebuild());

        public static readonly BindableProperty AutoPlayProperty =
            BindableProperty.Create(nameof(AutoPlay), typeof(bool), typeof(Flip), false);

        public static readonly BindableProperty IntervalProperty =
            BindableProperty.Create(nameof(Interval), typeof(int), typeof(Flip), 5000);

        readonly StackLayout slides = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };

        public Flip()
        {
            Content = slides;
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public bool AutoPlay
        {
            get => (bool)GetValue(AutoPlayProperty);
            set => SetValue(AutoPlayProperty, value);
        }

        public int Interval
        {
            get => (int)GetValue(IntervalProperty);
            set => SetValue(IntervalProperty, value);
        }

        void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (oldValue is INotifyCollectionChanged o)
                o.CollectionChanged -= OnCollectionChanged;
            if (newValue is INotifyCollectionChanged n)
                n.CollectionChanged += OnCollectionChanged;
            Rebuild();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Rebuild();

        void Rebuild()
        {
            slides.Children.Clear();
            if (ItemsSource == null || ItemTemplate == null)
                return;
            foreach (var item in ItemsSource)
            {
                var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
                var content = template.CreateContent();
                var view = content as View ?? (content as ViewCell)?.View;
                if (view == null)
                    continue;
                view.BindingContext = item;
                slides.Children.Add(view);
            }
        }
    }
}

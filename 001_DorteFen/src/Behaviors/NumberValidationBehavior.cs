/*
 * Colours an Entry's text red while it does not parse as a double and back to the default colour
 * when it does; the text itself is never changed.
 */
namespace DorteFen.Behaviors
{
    using System;
    using Xamarin.Forms;

    class NumberValidationBehavior : Behavior<Entry>
    {
        protected override void OnAttachedTo(Entry entry)
        {
            entry.TextChanged += OnEntryTextChanged;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(entry);
        }

        void OnEntryTextChanged(object sender, TextChangedEventArgs args)
        {
            double result;
            // Empty text and "12a" fail to parse and turn red; parsing follows the device's
            // current culture.
            bool isValid = Double.TryParse(args.NewTextValue, out result);
            ((Entry)sender).TextColor = isValid ? Color.Default : Color.Red;
        }
    }
}

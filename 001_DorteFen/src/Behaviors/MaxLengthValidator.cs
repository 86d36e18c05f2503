/*
 * Cuts an Entry's text down to a bindable maximum length whenever it changes, subscribing to
 * TextChanged on attach and unsubscribing on detach.
 */
namespace DorteFen.Behaviors
{
    using Xamarin.Forms;
    using System;
    public class MaxLengthValidator : Behavior<Entry>
    {
        /// <summary>
        /// Defaults to 0, so unless it is set, any non-empty text is cut to empty.
        /// </summary>
        public static readonly BindableProperty MaxLengthProperty =
         BindableProperty.Create("MaxLength", typeof(int), typeof(MaxLengthValidator), 0);

        public int MaxLength
        {
            get { return (int)GetValue(MaxLengthProperty); }
            set { SetValue(MaxLengthProperty, value); }
        }

        protected override void OnAttachedTo(Entry bindable)
        {
            bindable.TextChanged += bindable_TextChanged;
        }

        void bindable_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Example: with MaxLength 5, typing "abcdef" sets Text to "abcde", which raises
                // TextChanged again; that second pass stops here because 5 is not greater than 5.
                if (e.NewTextValue != null && e.NewTextValue.Length > 0 && e.NewTextValue.Length > MaxLength)
                {
                    ((Entry)sender).Text = e.NewTextValue.Substring(0, MaxLength);
                }
            }
            catch (Exception exception)
            {
                string strException = exception.Message;
            }
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.TextChanged -= bindable_TextChanged;
        }
    }
}

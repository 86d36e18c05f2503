// Stand-in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity, ViewRenderer<,> and ElementChangedEventArgs<>.
using System;
using System.ComponentModel;
using Android.OS;
using AView = Android.Views.View;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        /// <summary>Shows the app on the text screen: sets it current, shows its MainPage and sends Start.</summary>
        protected void LoadApplication(Application application)
        {
            if (application == null)
                throw new ArgumentNullException(nameof(application));
            Screen.Attach(this, application);
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }

        void SetElement(VisualElement element);
    }

    // What the screen needs of a renderer it made.
    interface IScreenRenderer : IVisualElementRenderer, IDisposable
    {
        object NativeControl { get; }
    }

    public abstract class ViewRenderer<TView, TNativeView> : global::Android.Views.ViewGroup, IScreenRenderer
        where TView : View where TNativeView : AView
    {
        bool disposed;

        protected ViewRenderer()
        {
            // Renderers are made with no arguments and take the activity from Forms.Context,
            // whereas Xamarin.Forms' Android renderers are given a Context in their constructor.
            Context = Forms.Context ?? global::Android.App.Application.Context;
        }

        public TView Element { get; private set; }

        public TNativeView Control { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        object IScreenRenderer.NativeControl => Control;

        public void SetElement(VisualElement element)
        {
            var old = Element;
            if (old != null)
                old.PropertyChanged -= OnElementPropertyChanged;
            Element = (TView)element;
            if (Element != null)
                Element.PropertyChanged += OnElementPropertyChanged;
            // Only OnElementChanged runs here; Xamarin.Forms' renderers also raise an
            // ElementChanged event.
            OnElementChanged(new ElementChangedEventArgs<TView>(old, Element));
        }

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
            AddView(control);
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !disposed)
            {
                disposed = true;
                if (Element != null)
                    Element.PropertyChanged -= OnElementPropertyChanged;
                Control?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}

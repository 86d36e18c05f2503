/*
 * Map view element that carries the current user, a bindable search key and a handler slot for map
 * page events.
 */
using System;
using Xamarin.Forms;
using DorteFen.Controller.Event;
using DorteFen.Model.Entity;

namespace DorteFen.Views
{
    public class BMap:View
    {
        public User user { get; set; }
        public BMap()
        {
            // Setting both options to FillAndExpand makes the map take all the space its parent
            // layout offers.
            this.VerticalOptions = this.HorizontalOptions = LayoutOptions.FillAndExpand;
        }

        public static readonly BindableProperty SearchKeyProperty =
            BindableProperty.Create("SearchKeyProperty", typeof(string), typeof(BMap), "", BindingMode.OneWay);

        /// <summary>
        /// Reads and writes go through the bindable property, so a OneWay binding from a view model
        /// can push new search keys.
        /// </summary>
        public string SearchKey
        {
            get { return (string)this.GetValue(SearchKeyProperty); }
            set { SetValue(SearchKeyProperty, value); }
        }

        /// <summary>
        /// A plain delegate field, so assigning it replaces any handler already set.
        /// </summary>
        public EventHandler<MapPageManageEventArgs> MapEventHandler;
    }
}

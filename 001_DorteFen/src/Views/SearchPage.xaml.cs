/*
 * A place search page whose list shows either the saved search history or live results. Typed or
 * submitted text goes out through the shared EventController as a search request. Results come
 * back on its PoiSearchResult event and replace the list's contents. Tapping a row sends that
 * place's uid out to be shown, closes the page and stores the row in the history kept by
 * SqliteHelper. The event subscription made in the constructor must be removed in OnDisappearing,
 * or the singleton keeps calling back into a closed page.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AsNum.XFControls;
using System.Collections.Generic;
using System.Linq;
using DorteFen.Utils;
using DorteFen.Controller.Event;

namespace DorteFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchPage : ContentPage
    {
        public List<PlaceItem> historyList;
        public SearchPage()
        {
            InitializeComponent();
            Loadhis();
            // Subscribes to a singleton's event; OnDisappearing removes it once the page is popped.
            EventController.GetInstance().PoiSearchResult += PioSearchResult;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // A page that has left the navigation stack is gone for good, so the shared controller
            // lets go of it.
            if (!Navigation.NavigationStack.Contains(this))
            {
                EventController.GetInstance().PoiSearchResult -= PioSearchResult;
            }
        }

        /// <summary>
        /// Replaces the list's source with whatever the store returns. Callers start it without
        /// awaiting, so the list fills in only when the read finishes.
        /// </summary>
        private async Task Loadhis()
        {
            PlaceList.ItemsSource = await SqliteHelper.GetInstance().GetPois();
        }

        /// <summary>
        /// Builds 21 items that share one name, with uids "1" through "21", and hands them to the
        /// store in a single batch call.
        /// </summary>
        private async static Task AddPois()
        {
            List<PlaceItem> hisList = new List<PlaceItem>();
            for (int i = 1; i <= 21; i++)
            {
                string name = i.ToString();
                PlaceItem item = new PlaceItem() { name = "示例运动馆", uid = name };
                hisList.Add(item);
            }
            await SqliteHelper.GetInstance().AddPois(hisList);
        }

        /// <summary>
        /// Switches the page between history mode and results mode. The operatelayout panel is
        /// visible only in history mode. Every non-empty change sends its own search, so typing
        /// "abc" sends three requests.
        /// </summary>
        public void OnSearchBarTextChanged(object sender, TextChangedEventArgs args)
        {
            try
            {
                // An empty box shows the stored history again, as opening the page does.
                if (args.NewTextValue == "")
                {
                    lbHistory.Text = "历史搜索记录";
                    Loadhis();
                    operatelayout.IsVisible = true;
                }
                else
                {
                    lbHistory.Text = "搜索结果";
                    EventController.GetInstance().FirePoiSearch(this, new PoiSearchClickedEventArgs(args.NewTextValue));
                    operatelayout.IsVisible = false;
                }

            }
            catch (Exception ex) { string expMsg = ex.Message; }
        }

        /// <summary>
        /// Sends the search bar's current text as a new request, the same call that typing makes.
        /// </summary>
        public void OnSearchButtonPressed(object sender, EventArgs agr)
        {
            try
            {
                EventController.GetInstance().FirePoiSearch(this, new PoiSearchClickedEventArgs(SearchBar.Text));
            }
            catch (Exception ex) { string expMsg = ex.Message; }
        }

        /// <summary>
        /// Copies only Name and Uid from each PoiItem, so funcimage stays unset on result rows. An
        /// empty result gives an empty list, which still replaces whatever was shown.
        /// </summary>
        public void PioSearchResult(object sender, PoiSearchResultEventArgs arg)
        {
            try
            {
                List<PlaceItem> list = new List<PlaceItem>();
                foreach (PoiItem res in arg.SearchResult)
                {
                    PlaceItem item = new PlaceItem();
                    item.name = res.Name;
                    item.uid = res.Uid;
                    list.Add(item);
                }
                PlaceList.ItemsSource = list;
            }
            catch (Exception ex) { string expMsg = ex.Message; }
        }

        private async void OnPreviousStepAsync(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// The tapped control's BindingContext is the row's PlaceItem. After the delete, history is
        /// reloaded from the store rather than edited in place.
        /// </summary>
        private void OnDeleteItem(object sender, EventArgs e)
        {
            try
            {
                SqliteHelper.GetInstance().DeletePoi((sender as BindableObject)?.BindingContext as PlaceItem);
                Loadhis();
            }
            catch (Exception ex) { string expMsg = ex.Message; }
        }

        /// <summary>
        /// Empties the list directly instead of reloading it from the store.
        /// </summary>
        private void OnClearHis(object sender, EventArgs e)
        {
            SqliteHelper.GetInstance().DeleteAllPois();
            PlaceList.ItemsSource = null;
        }

        private void OnMoreHis(object sender, ItemTappedEventArgs e)
        {
        }
        private void PlaceList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                if (!(e.Item is PlaceItem))
                    return;
                if (e.Item != null)
                {
                    // The uid goes to whichever listener shows the place. The page is then popped
                    // without awaiting, and the same item is saved to history.
                    string uid = (e.Item as PlaceItem).uid;
                    EventController.GetInstance().FirePoiShow(this, new PoiShowEventArgs(uid));
                    Navigation.PopAsync();

                    PlaceItem item = e.Item as PlaceItem;
                    // The history row's delete icon (the template's image, bound to funcimage).
                    item.funcimage = "delete.png";
                    SqliteHelper.GetInstance().AddPoi(item);
                }
            }
            catch (Exception ex) { string msg = ex.Message; }
        }

        /// <summary>
        /// Does the same as OnSearchButtonPressed, sending the current bar text as a search.
        /// </summary>
        private void OnSearchAsync(object sender, EventArgs e)
        {
            try
            {
                EventController.GetInstance().FirePoiSearch(this, new PoiSearchClickedEventArgs(SearchBar.Text));
            }
            catch (Exception ex) { string expMsg = ex.Message; }
        }
    }
}

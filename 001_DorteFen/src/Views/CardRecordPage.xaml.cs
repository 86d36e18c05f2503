/*
 * Shows a user's check-in history as a list of gym names and check-in times. The constructor loads
 * the records through UserManager.DoFunction, converts each into a CardRecordItem and binds them
 * to RecordList. Tapping a row only clears the selection, and the back handler pops this page.
 */
using DorteFen.Model.Entity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorteFen.Controller.Http;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DorteFen.Views
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CardRecordPage : ContentPage
	{

        public class CardRecordItem
        {
           
            public string Gymname { get; set; }

            public string Fitdate { get; set; }


        }

        public User user { get; set; }
		public List<CheckinHis> checkInList = new List<CheckinHis>();

		public CardRecordPage (User user)
		{
			InitializeComponent ();

            this.user = user;
			// Runs after InitializeComponent, because it assigns RecordList, which only exists
			// once the XAML has loaded.
			GetCheckinHistory();

		}


		private void GetCheckinHistory() {

			try
			{
				// The cast expects a List<CheckinHis>. Any exception here or below is caught, and
				// ItemsSource is then left unassigned.
				checkInList = (List<CheckinHis>)UserManager.DoFunction(user, MethodType.UserManager_MethodType.UserManager_CheckinHis);
				List<CardRecordPage.CardRecordItem> newList = new List<CardRecordPage.CardRecordItem>();

				foreach (CheckinHis checkin in checkInList)
				{
					CardRecordPage.CardRecordItem item = new CardRecordPage.CardRecordItem();
					item.Gymname = checkin.gym_name;
					// Strips the trailing fraction, e.g. "10:20:30.0" becomes "10:20:30".
					item.Fitdate = checkin.check_in_time.Replace(".0","");
					newList.Add(item);

				}
				this.RecordList.ItemsSource = newList;


			}
			catch(Exception e)
			{
				String msg = e.Message;
			}

		}



        async void OnPreviousStepAsync(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }



		void RecordList_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			var list = (ListView)sender;
			// Clearing the selection after each tap keeps any row from staying highlighted.
			list.SelectedItem = null;
		}



	}
}

/*
 * Builds a read-only list of the user's spending records. The constructor fetches SpendDetail
 * entries through UserManager.DoFunction, maps each to a SpendDetailItem with a trimmed time
 * string, and binds them to SpendItemsList. Any exception during the fetch or mapping is logged
 * with LogManager rather than thrown. The other handlers only navigate back or clear list
 * selection.
 */
using System;
using System.Collections.Generic;
using DorteFen.Model.Entity;
using DorteFen.Controller.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorteFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConsumptionDetailPage : ContentPage
    {
        public User user { get; set; }
        public List<SpendDetail> spendDetailList = new List<SpendDetail>();
        public ConsumptionDetailPage(User user)
        {
            // InitializeComponent must run first so that SpendItemsList exists before
            // InitSpendDetailList binds to it.
            InitializeComponent();
            this.user = user;
            InitSpendDetailList();
        }
        private void InitSpendDetailList()
        {
            try
            {
                // The cast throws if DoFunction returns another type, and a null result makes the
                // foreach throw; both land in the catch, leaving the list unbound.
                spendDetailList = (List<SpendDetail>)UserManager.DoFunction(user, MethodType.UserManager_MethodType.UserManager_SpendDetail);
                List<SpendDetailItem> spend_detail_list = new List<SpendDetailItem>();
                foreach (var item in spendDetailList)
                {
                    SpendDetailItem spendDetail = new SpendDetailItem();
                    spendDetail.gymName = item.gym_name;
                    // Replace strips every ".0" occurrence, not only a trailing one, so a time
                    // ending in ":00.0" becomes ":00".
                    spendDetail.spendTime = item.tran_time.Replace(".0", "");
                    spendDetail.money = item.money;
                    spend_detail_list.Add(spendDetail);
                }
                SpendItemsList.ItemsSource = spend_detail_list;
            }
            catch (Exception ex)
            {
                string a = ex.ToString();
                LogManager.UploadLog(user, LogLevel.Log_Level.ERROR, a);
            }
        }
        async void OnPreviousStepAsync(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
        void MenuItemsListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem raises ItemSelected again with null, which fails this type
            // check, so the handler does not recurse.
            if (e.SelectedItem is SpendDetailItem)
            {
                ((ListView)sender).SelectedItem = null;
            }
        }

        async void MenuItemsListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item is SpendDetailItem)
            {
                ((ListView)sender).SelectedItem = null;
            }
        }
        public class SpendDetailItem
        {
            public string gymName { get; set; } //健身房
            public string spendTime { get; set; }//消费时间
            public String money { get; set; }//金额
        }

    }
}

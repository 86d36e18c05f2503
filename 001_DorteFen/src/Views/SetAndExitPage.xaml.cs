/*
 * Shows a settings list of five entries: four open another page when tapped, and one clears a
 * stored preference after the user confirms. The constructor builds the entries and binds them to
 * the list view, and the tap handler dispatches on each entry's Id. OnAppearing resets every
 * entry's Tapped flag so entries work again after returning. The shared user is handed to the
 * account page and has its login cleared on exit.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorteFen.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SetAndExitPage : ContentPage
	{
        public Model.Entity.User user { get; set;}
        /// <summary>
        /// Each Id here must match a case in PersonalSet_ItemTapped; an entry whose Id has no case
        /// does nothing when tapped.
        /// </summary>
        public List<SetPageMenuItem> infoList = new List<SetPageMenuItem>();

        public SetAndExitPage(Model.Entity.User user)
        {
            InitializeComponent();

            this.user = user;

            infoList.Add(new SetPageMenuItem()
            {
                Id = 0,
                Tapped = false,
                Title = "账号管理及绑定",
            });

            infoList.Add(new SetPageMenuItem()
            {
                Id = 1,
                Tapped = false,
                Title = "运动风险自我评估",
            });

            infoList.Add(new SetPageMenuItem()
            {
                Id = 2,
                Tapped = false,
                Title = "用户协议",
            });

            infoList.Add(new SetPageMenuItem()
            {
                Id = 3,
                Tapped = false,
                Title = "关于我们",
            });

            infoList.Add(new SetPageMenuItem()
            {
                Id = 5,
                Tapped = false,
                Title = "清除缓存",
            });

            MenuItemsListView.ItemsSource = infoList;
        }

        async void OnPreviousStepAsync(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        async void OnExitAsync(object sender, EventArgs e)
        {
            // Clears the login both in memory and in stored preferences before returning to the
            // root page.
            this.user.login = "";
            App.UserPreferences.DeleteString("login");
            await Navigation.PopToRootAsync();
        }

        async void PersonalSet_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (!(e.Item is SetPageMenuItem item))
                return;

            ((ListView)sender).SelectedItem = null;
            switch (item.Id)
            {
                case 0:
                    // Tapped stops a second push while the first is pending, so a double tap on
                    // entry 0 opens one account page; OnAppearing clears the flag again.
                    if (!item.Tapped)
                    {
                        item.Tapped = true;
                        Navigation.PushAsync(new AccountBindPage(this.user));
                    }
                    break;
                case 1:
                    if (!item.Tapped)
                    {
                        item.Tapped = true;
                        Navigation.PushAsync(new RiskAssessmentPage());
                    }
                    break;
                case 2:
                    if (!item.Tapped)
                    {
                        item.Tapped = true;
                        Navigation.PushAsync(new UserProtocolPage());
                    }
                    break;
                case 3:
                    if (!item.Tapped)
                    {
                        item.Tapped = true;
                        Navigation.PushAsync(new AboutUsPage());
                    }
                    break;
                case 5:
                    // The action sheet returns the pressed button's text, so only the confirm
                    // button clears "ukey"; cancelling or dismissing leaves it unchanged.
                    if (await DisplayActionSheet("是否清除缓存？", "取消", "确定") == "确定")
                    {
                        App.UserPreferences.SetString("ukey", "");
                    }
                    break;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on each return from a pushed page, making every entry tappable again.
            for (int i = 0; i < infoList.Count; i++)
            {
                infoList[i].Tapped = false;
            }
        }
    }
}

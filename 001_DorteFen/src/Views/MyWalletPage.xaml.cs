/*
 * Shows a wallet summary for one user. The constructor loads the user's month cards, year cards,
 * remaining balance and spending records through the managers, fills three labels from them, and
 * uploads any exception to the log instead of throwing. The loaded lists stay in fields so the tap
 * handlers can decide whether to navigate. Each tap handler uses its gesture's BindingContext as a
 * bool flag so repeated taps push only one page, and OnAppearing clears all three flags whenever
 * the page is shown again.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorteFen.Controller.Http;
using DorteFen.Model.Entity;

namespace DorteFen.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MyWalletPage : ContentPage
	{
		public User user { get; set; }

		List<MonthCard> monthCardList = new List<MonthCard>();
		List<YearCard> yearCardList = new List<YearCard>();
		List<SpendDetail> spendDetailList = new List<SpendDetail>();

		public MyWalletPage (User user)
		{
			InitializeComponent ();
			this.user = user;

			// When App.Show_SpecUi is 0 the spending and balance panels are hidden, but their data
			// is still loaded below.
			if (App.Show_SpecUi == 0)
			{
				SpendDetailPanel.IsVisible = false;
				RemainMoneyPanel.IsVisible = false; 
			}
			
			try
			{
				monthCardList = (List<MonthCard>)MonthCardManager.SearchAllMonthCard(this.user);
				yearCardList = (List<YearCard>)YearCardManager.SearchYearCard(this.user);

				// Four cases by counts: for example, 2 month cards and 0 year cards give the
				// month-only text, and zero of both gives the no-card text.
				if (monthCardList.Count > 0 && yearCardList.Count > 0)
				{
					MonthCard_Label.Text = "您有" + monthCardList.Count.ToString() + "张月卡、" + yearCardList.Count.ToString() + "张年卡";
				}
				else if (monthCardList.Count > 0 && yearCardList.Count == 0)
				{
					MonthCard_Label.Text = "您有" + monthCardList.Count.ToString() + "张月卡";
				}
				else if (monthCardList.Count == 0 && yearCardList.Count > 0)
				{
					MonthCard_Label.Text = "您有" + yearCardList.Count.ToString() + "张年卡";
				}
				else
				{
					MonthCard_Label.Text = "您尚未办理健身卡";
				}

				HttpReturn returnRemainMoney = (HttpReturn)UserManager.DoFunction(this.user, MethodType.UserManager_MethodType.UserManager_GetRemainMoney);
				// On success, obj is both shown and copied into user.remainMoney, so pages later
				// pushed with this user carry the fetched balance.
				if (returnRemainMoney.success.Equals("true"))
				{
					Balance_Label.Text = "剩余" + returnRemainMoney.obj + "元";
					user.remainMoney = returnRemainMoney.obj;
				}
				else
				{
					Balance_Label.Text = "账户余额 0 元"; 
				}

				spendDetailList = (List<SpendDetail>)UserManager.DoFunction(this.user, MethodType.UserManager_MethodType.UserManager_SpendDetail);
				// A null result and an empty list both show the no-record text.
				if (spendDetailList == null)
				{
					ConsumptionDetail_Label.Text = "您尚无消费记录";
				}
				else
				{
					if (spendDetailList.Count == 0)
					{
						ConsumptionDetail_Label.Text = "您尚无消费记录";
					}
					else
					{
						ConsumptionDetail_Label.Text = "您有" + spendDetailList.Count.ToString() + "条消费记录";
					}
				}
			}
			catch(Exception e)
			{
				// A failure at any step skips the labels after it, and the lists keep whatever was
				// assigned before the failure.
				string error = e.ToString();

				LogManager.UploadLog(this.user, LogLevel.Log_Level.ERROR, error);
			}
		}

		async void OnPreviousStepAsync(object sender, EventArgs e)
		{
            await Navigation.PopAsync();
		}

        async void OnMonthCardAsync(object sender, EventArgs e)
		{
			// Tapping does nothing when the user has no cards of either kind.
			if(monthCardList.Count > 0 || yearCardList.Count > 0)
			{
				// A null context counts as not yet tapped. Once set, the flag blocks a second push
				// while the first is awaited or the pushed page is open.
				if (MonthCardTapped.BindingContext == null)
				{
					MonthCardTapped.BindingContext = false;
				}
				if ((bool)MonthCardTapped.BindingContext == true) return;
				MonthCardTapped.BindingContext = true;

				await Navigation.PushAsync(new MonthCardPage(user));
			}
		}


		async void OnBalanceAsync(object sender, EventArgs e)
		{
            if (BalanceTapped.BindingContext == null)
            {
                BalanceTapped.BindingContext = false;
            }
            if ((bool)BalanceTapped.BindingContext == true) return;
            BalanceTapped.BindingContext = true;

			await Navigation.PushAsync(new BalancePage(user));
		}

        async void OnConsumeDetailAsync(object sender, EventArgs e)
		{
            // spendDetailList is null when the spending call failed; that taps as no records.
            if (spendDetailList?.Count > 0)
            {
                if (ConsumeDetailTapped.BindingContext == null)
                {
                    ConsumeDetailTapped.BindingContext = false;
                }
                if ((bool)ConsumeDetailTapped.BindingContext == true) return;
                ConsumeDetailTapped.BindingContext = true;

                await Navigation.PushAsync(new ConsumptionDetailPage(user));
            }
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Clearing the flags here re-enables the taps after the user returns from a pushed
            // page.
            MonthCardTapped.BindingContext = false;
            BalanceTapped.BindingContext = false;
            ConsumeDetailTapped.BindingContext = false;
        }

    }
}

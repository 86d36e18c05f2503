/*
 * Shows the user's points total and a list of point history entries. The constructor fills the
 * list through UserManager.DoFunction, mapping each IntegralHis into a ScoreDetailItem. Two tab
 * handlers recolor their labels, toggle the underline views and rebind the same ListView. A
 * boolean kept in ScoreRuleTapped.BindingContext blocks repeated pushes of the rule page until
 * OnAppearing clears it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DorteFen.Model.Entity;
using DorteFen.Controller.Http;

namespace DorteFen.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MyScorePage : ContentPage
	{

		//数据项
		public User user { get; set; }

		//积分使用及明细
		public List<IntegralHis> integralList = new List<IntegralHis>();

		/// <summary>
		/// Display row bound by the list view, holding the time, reason and points as strings.
		/// </summary>
		public class ScoreDetailItem
		{
			public string gettime { get; set; }
			public string getreason{ get; set; }
			public string thescore { get; set; }

		}
		public IEnumerable<TabViewItem> TabViewSource { get; } = new List<TabViewItem>
		{
			new TabViewItem { Glyph='\uE65E', Title= "积分明细" },
			new TabViewItem { Glyph='\uE61A', Title= "积分使用" }
		};

		public MyScorePage(User user)
		{
			InitializeComponent();
			this.user = user;
			myScore.Text = user.integral;
			InitScoreDetailList();
		}

		/// <summary>
		/// 初始化
		/// </summary>
		private void InitScoreDetailList()
		{
			try
			{
				// The result is cast to List<IntegralHis>, so any other return type throws and
				// lands in the catch, leaving ItemsSource unset.
				integralList = (List<IntegralHis>)UserManager.DoFunction(user, MethodType.UserManager_MethodType.UserManager_IntegralHis);

				var scoreDetailList = new List<ScoreDetailItem>();

				foreach (var item in integralList)
				{
					var detail = new ScoreDetailItem();
					// Removes every ".0" in the string, not only a trailing one, e.g. "10:20:30.0"
					// becomes "10:20:30".
					detail.gettime = item.integral_time.Replace(".0", "");
					detail.getreason = item.description;
					detail.thescore = item.integral;
					scoreDetailList.Add(detail);
				}
				ScoreDetailList.ItemsSource = scoreDetailList;
			
			}
			catch (Exception e)
			{

				var a = e.Message;
			}
		}


		private void InitScoreUsedList()
		{
			try
			{
				List<ScoreDetailItem> scoreDetailList = new List<ScoreDetailItem>();
				// The usage tab binds an empty list to the same ListView, so it shows no rows.
				ScoreDetailList.ItemsSource = scoreDetailList;
			}
			catch (Exception e)
			{
				var a = e.Message;
			}
		}

		async void OnPreviousStepAsync(object sender, EventArgs e)
		{
			await Navigation.PopAsync();
		}
		async void OnScoreRuleAsync(object sender, EventArgs e)
		{
			// A null context counts as "not yet navigating".
			if (ScoreRuleTapped.BindingContext == null)
			{
				ScoreRuleTapped.BindingContext = false;
			}
			if ((bool)ScoreRuleTapped.BindingContext) return;
			// Set before awaiting the push so taps made during navigation return early at the
			// check above.
			ScoreRuleTapped.BindingContext = true;

			await Navigation.PushAsync(new ScoreRulePage());

		}
		private void OnScoreDetail(object sender, EventArgs e)
		{
			lbScoreDetail.TextColor = Color.FromHex("#323232");
			bvScoreDetail.IsVisible = true;
			lbScoreUsed.TextColor = Color.FromHex("#b4b4b4");
			bvScoreUsed.IsVisible = false;
			InitScoreDetailList();
		}

		private void OnScoreUsed(object sender, EventArgs e)
		{
			lbScoreDetail.TextColor = Color.FromHex("#b4b4b4");
			bvScoreDetail.IsVisible = false;
			lbScoreUsed.TextColor = Color.FromHex("#323232");
			bvScoreUsed.IsVisible = true;
			InitScoreUsedList();
		}
		private void ScoreDetailList_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			var listview = (ListView)sender;
			// Clears the selection so the row is not left highlighted and can be tapped again.
			listview.SelectedItem = null;

		}
		protected override void OnAppearing()
		{

			base.OnAppearing();

			// Resets the flag on return from the rule page so it can be opened again.
			ScoreRuleTapped.BindingContext = false;

		}
	}
}

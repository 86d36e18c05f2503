/*
 * Builds a list of pushed notices when the page is constructed, turning each notice into a
 * tappable framed card on the page's layout. The constructor fetches the notices once; every tap
 * pushes a detail page for that notice's remote HTML, and the back handler pops this page.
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
    public partial class NewInfoPage : ContentPage
    {
        /// <summary>
        /// Replaced by the fetched list; if fetching throws first, it stays empty.
        /// </summary>
        public List<PushInfo> sysPushInfoList = new List<PushInfo>();

        public NewInfoPage()
        {
            InitializeComponent();
            // Runs after InitializeComponent because it adds cards to SysInfoLayout, which only
            // exists once the XAML is loaded.
            GetSysInfoList();
        }



        async void OnPreviousStepAsync(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Every notice picture shares this handler; the tapped notice comes as its parameter.
        /// </summary>
        void OnInfoDetailAsync(object sender, EventArgs e)
        {
            //通过html活动链接打开url
            var info = (PushInfo)((TappedEventArgs)e).Parameter;
            // Plain concatenation with no separator added, so html_path must carry on directly
            // from FileUrl.
            string url = RemoteUrl.FileUrl + info.html_path;
            Navigation.PushAsync(new InfoDetailPage(url, info.title));
        }

        //获取系统推送消息列表
        void GetSysInfoList()
        {
            try
            {
                // A result that is not a List<PushInfo> makes this cast throw, which skips every
                // card.
                sysPushInfoList = (List<PushInfo>)SysManager.SearchPushInfo();

                foreach (var info in sysPushInfoList)
                {
                    // Every card shows the same picture; only the labels below it differ per
                    // notice.
                    Image image = new Image
                    {
                        Source = "info1.png",
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand
                    };
                    // Each card gets its own recognizer, so a tap hands over the notice from this
                    // iteration.
                    var tapped = new TapGestureRecognizer { CommandParameter = info };
                    tapped.Tapped += OnInfoDetailAsync;
                    image.GestureRecognizers.Add(tapped);//给图像添加点击事件

                    StackLayout stackLayout = new StackLayout
                    {
                        Padding = new Thickness(0),
                        Children = {
                            image,
                            new StackLayout {
                                Padding = new Thickness(10),
                                Children = {
                                    new Label{ FontSize = 17, Text = info.title, TextColor = Color.Black, FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center },
                                    new Label{ FontSize = 15, Text = info.push_time, TextColor = Color.Black,VerticalOptions = LayoutOptions.End}
                                }
                            }
                        },
                    };

                    // Thickness(15, 10) sets 15 on the left and right and 10 on the top and
                    // bottom.
                    Frame Framecell = new Frame
                    {
                        Padding = new Thickness(0),
                        Margin = new Thickness(15, 10),
                        Content = stackLayout
                    };

                    // Cards are appended in list order, and any exception part way through keeps
                    // the cards already added.
                    SysInfoLayout.Children.Add(Framecell);
                }
            }
            catch (Exception err)
            {
                err.ToString();
            }
        }
    }
}

/*
 * Starts the app. The constructor creates the local PlaceItem table, rebuilds the user from stored
 * preferences, asks the server for the special-UI setting and then picks the first page. A stored
 * login of "log_sucess" with a sign leads to an automatic token login, which opens UserMainPage on
 * success; every other case lands on RequireCode. Init must run before the constructor, because
 * the user is read through UserPreferences.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorteFen.Model.Entity;
using Newtonsoft.Json;
using DorteFen.Controller.Http;
using DorteFen.Utils;
using DorteFen.Views;
using SQLite.Net;
using System.Threading.Tasks;

namespace DorteFen
{
    public partial class App : Application
    {
        /// <summary>
        /// The session user, filled from preferences in the constructor and passed to the server
        /// calls and to UserMainPage.
        /// </summary>
        public User user { get; set; }

        /// <summary>
        /// Uses the blocking connection; the constructor calls it before reading any preferences.
        /// </summary>
        public void CreateAllTables()
        {
            DependencyService.Get<DorteFen.Utils.ISQLite>().GetConnection().CreateTable<PlaceItem>();
        }

        public async Task CreateAllTablesAsync()
        {
            // ConfigureAwait(false) lets the continuation run without returning to the caller's
            // context.
            await DependencyService.Get<DorteFen.Utils.ISQLite>().GetAsyncConnection().CreateTableAsync<PlaceItem>().ConfigureAwait(false);
        }

        public void DropAllTables()
        {
            DependencyService.Get<DorteFen.Utils.ISQLite>().GetConnection().DropTable<PlaceItem>();
        }

        /// <summary>
        /// Reset to 0 in the constructor, and replaced by the returned obj parsed as an int only
        /// when the server reports success.
        /// </summary>
        public static int Show_SpecUi { set; get; }

        public App()
        {
            InitializeComponent();

            CreateAllTables();

            // 从设备缓存加载user的value 没有则是""
            user = new User();
            user.phone = UserPreferences.GetString("phone");
            user.login = UserPreferences.GetString("login");
            user.sign = UserPreferences.GetString("sign");

            // 检查特别界面设置
            Show_SpecUi = 0;
            // Runs before the try below, so exceptions from this call or the parse leave the
            // constructor instead of reaching the logging handler.
            HttpReturn hshow_spec = (HttpReturn)DorteFen.Controller.Http.AppManager.DoFunction(user, "", MethodType.AppManager_MethodType.AppManager_ShowSpecUI);
            // 服务器返回成功
            if (hshow_spec.success.Equals("true"))
            {
                Show_SpecUi = int.Parse(hshow_spec.obj);
            }

            try
            {
                // 用户未登录 优先显示
                if (string.IsNullOrEmpty(user.login) || string.IsNullOrEmpty(user.sign))
                {
                    MainPage = new NavigationPage(new RequireCode());
                }
                else if (user.login.Equals("log_sucess"))
                {
                    // The stored token is checked with the server; a reply whose success isn't
                    // "true" sends the user back to the code screen.
                    HttpReturn hPutSpot = (HttpReturn)Login.DoFunction(user, MethodType.Login_MethodType.Login_App_Auto_Login_Token);
                    if (hPutSpot.success.Equals("true"))
                    {
                        MainPage = new NavigationPage(new UserMainPage(user));
                    }
                    else
                    {
                        MainPage = new NavigationPage(new RequireCode());
                    }
                }
                else
                {
                    MainPage = new NavigationPage(new RequireCode());
                }
            }
            catch (Exception e)
            {
                // The error is uploaded along with the loaded user and then swallowed, so
                // construction still completes, on the sign-in code screen.
                string message = e.ToString();
                LogManager.UploadLog(user, LogLevel.Log_Level.ERROR, message);
                MainPage = new NavigationPage(new RequireCode());
            }
        }

        /// <summary>
        /// Null until Init is called, so Init must come first.
        /// </summary>
        public static IUserPreferences UserPreferences { get; private set; }

        public static void Init(IUserPreferences userPreferencesImpl)
        {
            App.UserPreferences = userPreferencesImpl;
        }

        protected override void OnStart()
        {
            // Handle when your app starts
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }
    }
}

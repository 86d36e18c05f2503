/*
 * Defines the numeric operation codes for each server module, the module endpoint addresses and
 * the shared session token, and the client calls for the gym module. Each call creates its own
 * HttpClient and adds a millisecond timestamp, the current RemoteUrl.Token and a "sign" header
 * holding the encrypted JSON of the parameter dictionary. It then posts with no body and blocks
 * until the reply arrives. UpdateToken reads a "param" reply header and replaces the static token,
 * so whichever call comes next, from any module, sends the refreshed value. Replies become
 * HttpReturn objects, some are further parsed into entity lists, and caught exceptions come back
 * as HttpReturn with success "false".
 */
using Newtonsoft.Json;
using DorteFen.Model.Entity;
using DorteFen.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;

namespace DorteFen.Controller.Http
{
    /// <summary>
    /// Holds one enum per server module; a value's int form, turned into a string, goes into the
    /// "method" parameter so the module's endpoint knows which operation to run. For example,
    /// AddFeedback below sends GymManager_AddFeedback as "14".
    /// </summary>
    public class MethodType
    {
        /// <summary>
        /// Values run from 0 to 16 with no gaps; the server reads the number, not the name, so
        /// renumbering an entry changes which operation a request asks for.
        /// </summary>
        public enum GymManager_MethodType {//场馆管理模块
            GymManager_Register = 0,//注册场馆账户
             GymManager_UpdateDetail = 1,//更新场馆信息
             GymManager_Delete = 2,//删除场馆
             GymManager_GetList = 3,//查询所有场馆
             GymManager_GetDetail = 4,//获取场馆详情
             GymManager_UserCheckin = 5,//用户签到打卡
             GymManager_AddLesson = 6,//添加场馆课程
             GymManager_UpdateLesson = 7,//更新场馆课程
             GymManager_DeleteLesson = 8,//删除场馆课程
             GymManager_SearchLesson=9,//查询场馆课程
             GymManager_UploadPhoto = 10,//上传场馆相册照片
             GymManager_DownloadPhoto = 11,//下载相册照片
             GymManager_GetPhotoList = 12,//查询相册照片列表
             GymManager_DeletePhoto = 13,//删除场馆相册照片
             GymManager_AddFeedback = 14,//添加场馆客户反馈
             GymManager_SearchFeedback = 15,//查询场馆客户反馈信息
             GymManager_GetStatistic = 16,//获取场馆统计情况
        }
        /// <summary>
        /// Codes for the App endpoint, 0 to 5; only their int values travel in requests.
        /// </summary>
        public enum AppManager_MethodType
        {//App管理模块
            AppManager_AddFeedback = 0,//添加反馈
            AppManager_UploadFeedbackPhoto = 1,//上传反馈图片
            AppManager_DownloadFeedbackPhoto = 2,//下载反馈图片
            AppManager_SearchFeedback = 3,//搜索反馈信息
            AppManager_GetFeedbackPhotoList = 4, //获取所有文件路径
            AppManager_ShowSpecUI=5,//展示特定页面
        }

        //登录模块
        public enum Login_MethodType
        {
            /// <summary>
            /// Codes for the login endpoint, where the token that later requests carry in their
            /// headers is handled.
            /// </summary>
            Login_App_Get_WebCode_Token = 0,//App端发送验证码
            Login_App_Auto_Login_Token = 1,//App端自动登录
            Login_Gym_Login_Token = 2,//场馆端提交登录信息
        }

        //文件管理模块
        public enum FileManager_MethodType
        {
            /// <summary>
            /// Unlike the other enums, these values sit under the file endpoint and name kinds of
            /// stored media rather than actions.
            /// </summary>
            FileManager_CoachHead = 0,//私人教练头像
            FileManager_AppFeedbackMedia = 1,//App反馈图片路径
            FileManager_GymMedia=2,//场馆图片路径
            FileManager_UserHead = 3,//个人头像路径
            FileManager_UserWechatHead=4,//个人微信头像
            FileManager_UserQQHead=5,//个人QQ头像
            FileManager_UserFriendsCircle=6,//个人朋友圈头像
        }


        //用户管理模块
        public enum UserManager_MethodType
        {
            /// <summary>
            /// Codes 0 to 18 for the user endpoint; as elsewhere, the number sent must match the
            /// server's table.
            /// </summary>
            UserManager_GetWebCode = 0,//服务器向用户手机发送验证码
            UserManager_VerifyWebCode = 1,//验证服务器返回验证码
            UserManager_GetSMSCode = 2,//获取短信验证码
            UserManager_VerifySMSCode = 3,//验证短信验证码
            UserManager_Register = 4, //用户注册
            UserManager_UploadHeadPhoto = 5,//用户上传头像
            UserManager_DownloadHeadPhoto = 6,
            UserManager_UpdateDetail = 7,
            UserManager_GetDetail = 8,
            UserManager_CheckinHis = 9,//获取签到记录
            UserManager_BindWechat = 10,//绑定微信
            UserManager_UnBindWechat = 11,//解除绑定微信
            UserManager_BindQQ = 12,//绑定QQ
            UserManager_UnBindQQ = 13,//解绑QQ
            UserManager_BindWebo = 14,//绑定微博
            UserManager_UnBindWebo = 15,//解绑微博
            UserManager_GetRemainMoney = 16,//获取用户账户余额
            UserManager_SpendDetail = 17,//用户消费记录
            UserManager_IntegralHis=18,//查询用户历史积分
        }
        //同享卡管理模块
        public enum YearCardManager_MethodType
        {
            /// <summary>
            /// Codes for the year-card endpoint, 0 to 4, laid out the same way as the month-card
            /// codes below.
            /// </summary>
            YearCardManager_Register = 0,//下单购买
            YearCardManager_Update = 1,//更新同享卡
            YearCardManager_Delete = 2,//删除同享卡
            YearCardManager_GetCard = 3,//获取指定场馆同享卡
            YearCardManager_GetCardList = 4,//获取可用场馆同享卡列表
        }
        //包月卡管理模块
        public enum MonthCardManager_MethodType
        {
            /// <summary>
            /// Codes for the month-card endpoint; MonthCardManager sends 0 for Register, 3 for
            /// GetCard and 4 for GetCardList.
            /// </summary>
            MonthCardManager_Register = 0,//下单购买
            MonthCardManager_Update = 1,//更新包月卡
            MonthCardManager_Delete = 2,//删除包月卡
            MonthCardManager_GetCard =3,//获取指定场馆包月卡
            MonthCardManager_GetCardList = 4, //获取私人场馆包月卡列表
        }

        //系统管理模块
        public enum SysManager_MethodType
        {
            SysManager_SearchPushInfo = 0,//查询gym推送信息
        }

        //个人课程管理模块
        public enum PersonalLessonManager_MethodType
        {
            PersonalLessonManager_AddUserLesson = 0,//添加教练课程
            PersonalLessonManager_UpdateUserLesson =1,//更新教练课程
            PersonalLessonManager_DeleteUserLesson=2,//删除教练课程
            PersonalLessonManager_SearchUserLesson=3,//搜索个人课程
            PersonalLessonManager_BookUserLesson=4,//预定个人课程
            PersonalLessonManager_CancelUserLesson=5,//取消个人课程
            PersonalLessonManager_GivenUserLesson=6,//赠送个人课程
            PersonalLessonManager_SearchBookLesson=7,//查询场馆课程预定信息
        }
        //教练管理模块
        public enum PersonalCoachManager_MethodType
        {
            PersonalCoachManager_AddCoach=0,//加入教练信息
            PersonalCoachManager_UpdateCoach=1,//更新教练信息
            PersonalCoachManager_GetCoach=2,//查询教练详细信息
            PersonalCoachManager_UploadHeadPhoto=3,//上传教练头像
            PersonalCoachManager_DownloadHeadPhoto=4,//下载教练头像
            PersonalCoachManager_DeleteCoach=5,//删除教练信息
            PersonalCoachManager_SearchCoach=6,//查询教练信息
            PersonalCoachManager_AddFreeSection=7,//增加教练的体验课
            PersonalCoachManager_UpdateFreeSection=8,//更新教练体验课
            PersonalCoachManager_DeleteFreeSection=9,//删除教练体验课
            PersonalCoachManager_SearchFreeSection=10,//查询教练体验课
        }
    }
    /// <summary>
    /// Static state shared by every manager class: the endpoint addresses and the one session token
    /// that every request sends and every reply may replace.
    /// </summary>
    public class RemoteUrl {
     

        /// <summary>
        /// 更新token
        /// </summary>
        /// <param name="response"></param>
        public static void UpdateToken(HttpResponseMessage response)
        {
            // Walks every reply header and acts only on a key exactly equal to "param", since
            // Equals here is case-sensitive. The first value of that header is JSON for an
            // HttpReturn; when its success is "true", obj is decrypted with Key.httpKey and
            // becomes the new token. With no such header, Token stays as it was. Any exception,
            // such as an empty header value or bad JSON, is caught before Token is assigned, so
            // Token is then unchanged as well.
            try
            {
                ICryptUtil cryptUtil = DependencyService.Get<ICryptUtil>();
                foreach (KeyValuePair<string, IEnumerable<string>> item in response.Headers)
                {
                    if (item.Key.Equals("param"))
                    {
                        //解密token
                        HttpReturn tret = JsonConvert.DeserializeObject<HttpReturn>(item.Value.ElementAt(0));
                        if (tret.success.Equals("true"))
                        {
                            RemoteUrl.Token = cryptUtil.DecryptDES(tret.obj, Key.httpKey);
                        }
                    }
                }
               }
            catch (Exception exp) { }

        }


        
        /// <summary>
        /// Starts as null and is set only by UpdateToken; every request copies whatever value it
        /// holds at the moment of the call into its "token" header.
        /// </summary>
        public static string Token = null;
        public static string FileUrl = "http://www.fitness-service.example/media"; //下载链接
        public static string WxPayUnifyOrder = "http://www.fitness-service.example/DorteFenService/servlet/WxPayUnifyOrder"; //微信支付
        public static string AliPayUnifyOrder = "http://www.fitness-service.example/DorteFenService/servlet/AliPayUnifyOrder"; //支付宝支付

        /// <summary>
        /// Each module has its own endpoint; the operation is not in the address but in the
        /// "method" entry inside the signed parameters.
        /// </summary>
        public static string Login = "http://www.fitness-service.example/DorteFenService/servlet/Login"; //登录模块
        public static string UserManager = "http://www.fitness-service.example/DorteFenService/servlet/UserManager"; //用户管理模块
        public static string GymManager = "http://www.fitness-service.example/DorteFenService/servlet/GymManager"; //场馆管理模块
        public static string SysManager = "http://www.fitness-service.example/DorteFenService/servlet/SysManager"; //系统管理模块
        public static string MonthCardManager = "http://www.fitness-service.example/DorteFenService/servlet/MonthCardManager"; //月卡管理模块
        public static string YearCardManager = "http://www.fitness-service.example/DorteFenService/servlet/YearCardManager";//年卡管理模块
        public static string AppManager = "http://www.fitness-service.example/DorteFenService/servlet/AppManager";//App端管理模块
        public static string FileManager = "http://www.fitness-service.example/DorteFenService/servlet/FileManager";//文件管理模块
        public static string UserLessonManager= "http://www.fitness-service.example/DorteFenService/servlet/PersonalLessonManager";//个人课程管理模块
        public static string PersonalCoachManager = "http://www.fitness-service.example/DorteFenService/servlet/PersonalCoachManager";//教练管理模块

    }
    /// <summary>
    /// Client calls for the gym endpoint. Every method returns Object, which may be a typed list,
    /// an HttpReturn or null, so callers must check the runtime type.
    /// </summary>
    public class GymManager
    {
        /// <summary>
        /// 场馆管理模块请求
        /// </summary> 

        public static Object DoFunction(Dictionary<String, String> param, MethodType.GymManager_MethodType method)
        {

            // The method argument only decides how the reply is read. The "method" code itself
            // must already be in param, because it is signed and sent as it stands and nothing
            // here adds it.
            try
            {
                using HttpClient httpClient = new HttpClient();
                Uri uriClient = new Uri(RemoteUrl.GymManager);
                DateTime startTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                // DateTime ticks are 100 ns, so dividing the tick difference by 10000 gives
                // milliseconds since 1970-01-01. For example, one second after that point is
                // 10,000,000 ticks, which gives 1000.
                long timestamp = (DateTime.UtcNow.Ticks - startTime.Ticks) / 10000;//计算时间戳,表示是第几个tick，精确到毫秒
                string signUrl;
                ICryptUtil cryptUtil = DependencyService.Get<ICryptUtil>();
                //添加头部信息,不能添加QueryString
                httpClient.DefaultRequestHeaders.Add("timestamp", timestamp.ToString());
                httpClient.DefaultRequestHeaders.Add("token", RemoteUrl.Token);
                // Calls whose method is not listed in this switch send no request and end at the
                // final return null.
                switch (method)
                {
                    case MethodType.GymManager_MethodType.GymManager_GetList: //获取场馆列表
                        //头部加sign
                        signUrl = JsonConvert.SerializeObject(param);
                        httpClient.DefaultRequestHeaders.Add("sign", cryptUtil.EncryptDES(signUrl, Key.httpKey));
                        // Blocking on .Result holds the calling thread until the server answers or
                        // the request throws into the catch below.
                        HttpResponseMessage responseGetList = httpClient.PostAsync(uriClient, null).Result;
                        var taskGetList = responseGetList.Content.ReadAsStringAsync();
                        //更新token
                        RemoteUrl.UpdateToken(responseGetList);         
                        HttpReturn retGetList = JsonConvert.DeserializeObject<HttpReturn>(taskGetList.Result);
                        // Success is the string "true", not a bool. A reply with any other value
                        // breaks out and reaches the final return null, the same result as an
                        // empty obj.
                        if (retGetList.success.Equals("true"))
                        {
                            string arrayInfo = retGetList.obj;
                            if (string.IsNullOrEmpty(arrayInfo))
                            {
                                return null;
                            }
                            List<Gym> ret = JsonHelper.DeserializeJsonToList<Gym>(arrayInfo);
                            return ret;
                        }
                        break;
                    // Detail and check-in share one path and return the HttpReturn unchecked, so
                    // the caller must test success and read obj itself.
                    case MethodType.GymManager_MethodType.GymManager_GetDetail:   //获取场馆详细信息
                    case MethodType.GymManager_MethodType.GymManager_UserCheckin: //用户打卡
                        //头部加sign
                        signUrl = JsonConvert.SerializeObject(param);
                        httpClient.DefaultRequestHeaders.Add("sign", cryptUtil.EncryptDES(signUrl, Key.httpKey));
                        HttpResponseMessage responseGetDetail = httpClient.PostAsync(uriClient, null).Result;
                        var taskGetDetail = responseGetDetail.Content.ReadAsStringAsync();
                        //更新token
                        RemoteUrl.UpdateToken(responseGetDetail);              
                        HttpReturn retGetDetail = JsonConvert.DeserializeObject<HttpReturn>(taskGetDetail.Result);
                        return retGetDetail;
                    // Same flow as GetList, but obj is parsed into SearchLesson items instead of
                    // Gym.
                    case MethodType.GymManager_MethodType.GymManager_SearchLesson://查询场馆内所有课程指定时间信息
                        signUrl = JsonConvert.SerializeObject(param);
                        httpClient.DefaultRequestHeaders.Add("sign", cryptUtil.EncryptDES(signUrl, Key.httpKey));         
                        HttpResponseMessage responseLesson = httpClient.PostAsync(uriClient, null).Result;
                        var taskLesson = responseLesson.Content.ReadAsStringAsync();                
                        RemoteUrl.UpdateToken(responseLesson);        
                        HttpReturn retLesson = JsonConvert.DeserializeObject<HttpReturn>(taskLesson.Result);
                        if (retLesson.success.Equals("true"))
                        {
                            string arrayInfo = retLesson.obj;
                            if (string.IsNullOrEmpty(arrayInfo))
                            {
                                return null;
                            }
                            List<SearchLesson> ret = JsonHelper.DeserializeJsonToList<SearchLesson>(arrayInfo);
                            return ret;
                        }
                        break;
                    case MethodType.GymManager_MethodType.GymManager_GetPhotoList:
                        break;
                }

            }
            catch (Exception exp)
            {
                HttpReturn ret = new HttpReturn();
                ret.success = "false";
                ret.obj = (exp.ToString());
                return ret;
            }
            return null;
        }

        /// <summary>
        /// 添加反馈提醒
        /// </summary>
        public static Object AddFeedback(User user,string gymId,string strDesc)
        {
            // Unlike DoFunction, this method builds its own parameters. It sends code 14 with
            // gym_id, an empty title, the description and the user's id, and returns the reply
            // HttpReturn without checking success.
            try
            {
                using HttpClient httpClient = new HttpClient();
                Uri uriClient = new Uri(RemoteUrl.GymManager);
                DateTime startTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                long timestamp = (DateTime.UtcNow.Ticks - startTime.Ticks) / 10000;//计算时间戳,表示是第几个tick，精确到毫秒
                Dictionary<string, string> param = new Dictionary<string, string>();
                ICryptUtil cryptUtil = DependencyService.Get<ICryptUtil>();
                //添加头部信息,不能添加QueryString
                httpClient.DefaultRequestHeaders.Add("timestamp", timestamp.ToString());
                httpClient.DefaultRequestHeaders.Add("token", RemoteUrl.Token);
                param.Add("method", ((int)MethodType.GymManager_MethodType.GymManager_AddFeedback).ToString());
                param.Add("gym_id", gymId);
                param.Add("title", "");
                param.Add("description", strDesc);
                // A null user throws here; the catch turns that into an HttpReturn with success
                // "false", and no request is sent.
                param.Add("user_id", user.id);

                //头部加sign
                string signUrl = JsonConvert.SerializeObject(param);
                httpClient.DefaultRequestHeaders.Add("sign", cryptUtil.EncryptDES(signUrl, Key.httpKey));
                HttpResponseMessage response = httpClient.PostAsync(uriClient, null).Result;
                //获取返回信息
                var task = response.Content.ReadAsStringAsync();
                //更新token
                RemoteUrl.UpdateToken(response);
             
                HttpReturn ret = JsonConvert.DeserializeObject<HttpReturn>(task.Result);
                return ret;

            }
            catch (Exception exp)
            {
                HttpReturn httpReturn = new HttpReturn();
                httpReturn.success = "false";
                httpReturn.obj = exp.ToString();
                return httpReturn;
            }

        }

    }
}

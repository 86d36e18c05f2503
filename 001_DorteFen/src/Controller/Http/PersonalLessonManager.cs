/*
 * Wraps the user-lesson endpoint: it lists a user's private lessons, lists the lessons the user
 * can book, books time sections with a coach and cancels a booking. Every call follows the same
 * order. It sets timestamp and token headers and builds a map with a numeric method selector. It
 * encrypts that JSON with des.EncryptDES and Key.httpKey into the sign header, then sends an empty
 * POST, reads the reply while blocking and calls RemoteUrl.UpdateToken. The two searches turn a
 * successful obj into a typed list and otherwise return null. Booking and cancelling return the
 * HttpReturn as parsed. Exceptions become an HttpReturn whose success is "false".
 */
using Newtonsoft.Json;
using DorteFen.Controller;
using DorteFen.Model.Entity;
using DorteFen.Utils;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Forms;



/// <summary>
/// 个人课程管理
/// 
/// function list:
/// SearchUserLesson: 查询用户私教课程
/// 
/// BookUserLesson: 预订个人课时
/// 
/// CancelUserLesson: 取消预约课时
///
/// </summary>

namespace DorteFen.Controller.Http
{
    class PersonalLessonManager
    {
        // 查询
        public static Object SearchUserLesson(User user)
        {
            try
            {
                using HttpClient httpClient = new HttpClient();

                var uri = new System.Uri(RemoteUrl.UserLessonManager);


                // 时间戳
                DateTime startTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                var timespan = DateTime.UtcNow.Ticks - startTime.Ticks;
                // Ticks are 100-nanosecond units, so dividing by TicksPerMillisecond (10,000)
                // turns, for example, 15,000 ticks since the epoch into 1 millisecond and discards
                // the remainder.
                long timestamp = timespan / TimeSpan.TicksPerMillisecond;

                // json
                Dictionary<String, String> param = new Dictionary<String, String>();
                // The crypt helper comes from Xamarin.Forms DependencyService, so a platform
                // without a registered ICryptUtil leaves des null. EncryptDES then throws, which
                // the catch converts.
                ICryptUtil des = DependencyService.Get<ICryptUtil>();

                // header
                httpClient.DefaultRequestHeaders.Add("timestamp", timestamp.ToString());
                httpClient.DefaultRequestHeaders.Add("token", RemoteUrl.Token);

                // param
                param.Add("method", "3");
                // The map is serialized by Newtonsoft.Json as a flat object of string values;
                // user.id is the only field besides the method selector.
                param.Add("user_id", user.id);

                String sParam = JsonConvert.SerializeObject(param);

                // sign
                httpClient.DefaultRequestHeaders.Add("sign", des.EncryptDES(sParam, Key.httpKey));

                // No content is posted, so the parameters exist only in the encrypted sign header.
                var result = httpClient.PostAsync(uri, null);
                var conToken = result.Result.Content.ReadAsStringAsync();
                // The token update runs before the body is parsed, so it takes effect even when
                // parsing or the success check fails.
                RemoteUrl.UpdateToken(result.Result);

                HttpReturn back = JsonConvert.DeserializeObject<HttpReturn>(conToken.Result);

                // 根据请求返回状态进行操作    
                if (!back.success.Equals("true"))
                {
                    // A non-"true" success and an empty obj both return null, while exceptions
                    // return an HttpReturn, so callers must test the returned type.
                    return null;
                }

                String obj = back.obj;

                if (String.IsNullOrEmpty(obj))
                {
                    return null;
                }

                // The cast to List<PersonalLesson> throws if JsonHelper returns a different type,
                // and the catch turns that into an HttpReturn.
                return (List<PersonalLesson>)JsonHelper.DeserializeJsonToList<PersonalLesson>(obj);
            }
            catch (Exception ex)
            {
                return new HttpReturn
                {
                    success = "false",
                    obj = ex.ToString(),
                };
            }
        }


        /// <summary>
        /// 查询可预订私教列表
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public static Object SearchBookLesson(User user)
        {
            try
            {
                using HttpClient httpClient = new HttpClient();

                var uri = new System.Uri(RemoteUrl.UserLessonManager);


                // 时间戳
                DateTime startTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                var timespan = DateTime.UtcNow.Ticks - startTime.Ticks;
                long timestamp = timespan / TimeSpan.TicksPerMillisecond;

                // json
                Dictionary<String, String> param = new Dictionary<String, String>();
                ICryptUtil des = DependencyService.Get<ICryptUtil>();

                // header
                httpClient.DefaultRequestHeaders.Add("timestamp", timestamp.ToString());
                httpClient.DefaultRequestHeaders.Add("token", RemoteUrl.Token);

                // param
                param.Add("method", "7");
                // This uses the same endpoint and user_id as SearchUserLesson; only the method
                // selector differs.
                param.Add("user_id", user.id);

                String sParam = JsonConvert.SerializeObject(param);

                // sign
                httpClient.DefaultRequestHeaders.Add("sign", des.EncryptDES(sParam, Key.httpKey));

                var result = httpClient.PostAsync(uri, null);
                var conToken = result.Result.Content.ReadAsStringAsync();
                RemoteUrl.UpdateToken(result.Result);

                HttpReturn back = JsonConvert.DeserializeObject<HttpReturn>(conToken.Result);

                // 根据请求返回状态进行操作    
                if (!back.success.Equals("true"))
                {
                    return null;
                }

                String obj = back.obj;

                if (String.IsNullOrEmpty(obj))
                {
                    return null;
                }

                // Entries become BookLesson objects, and the same null and exception rules as in
                // SearchUserLesson apply.
                return (List<BookLesson>)JsonHelper.DeserializeJsonToList<BookLesson>(obj);
            }
            catch (Exception ex)
            {
                return new HttpReturn
                {
                    success = "false",
                    obj = ex.ToString(),
                };
            }
        }

        /// <summary>
        /// 预约个人课程
        /// </summary>
        /// <returns></returns>
        public static Object BookUserLesson(string coach_id, string user_id, string gym_id, string book_day, String book_sec_bits)
        {
            try
            {
                using HttpClient httpClient = new HttpClient();

                var uri = new System.Uri(RemoteUrl.UserLessonManager);


                // 时间戳
                DateTime startTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                var timespan = DateTime.UtcNow.Ticks - startTime.Ticks;
                long timestamp = timespan / TimeSpan.TicksPerMillisecond;

                // json
                Dictionary<String, String> param = new Dictionary<String, String>();
                ICryptUtil des = DependencyService.Get<ICryptUtil>();

                // header
                httpClient.DefaultRequestHeaders.Add("timestamp", timestamp.ToString());
                httpClient.DefaultRequestHeaders.Add("token", RemoteUrl.Token);

                // param
                param.Add("method", "4");
                // All five arguments pass through unchanged as strings. book_day and book_sec_bits
                // are not parsed or checked here, so their format must already match what the
                // server expects.
                param.Add("coach_id", coach_id);
                param.Add("user_id", user_id);
                param.Add("gym_id", gym_id);
                param.Add("book_day", book_day);
                param.Add("book_sec_bits", book_sec_bits);

                String sParam = JsonConvert.SerializeObject(param);

                // sign
                httpClient.DefaultRequestHeaders.Add("sign", des.EncryptDES(sParam, Key.httpKey));

                // The booking is a single POST with no body and no retry, so a failure in transit
                // surfaces only through the catch below.
                var result = httpClient.PostAsync(uri, null);
                var conToken = result.Result.Content.ReadAsStringAsync();
                RemoteUrl.UpdateToken(result.Result);

                // 根据请求返回状态进行操作    
                HttpReturn back = JsonConvert.DeserializeObject<HttpReturn>(conToken.Result);

                // The caller receives the parsed HttpReturn and must check success itself.
                return back;
            }
            catch (Exception ex)
            {
                return new HttpReturn
                {
                    success = "false",
                    obj = ex.ToString(),
                };
            }
        }


        /// <summary>
        /// 取消预约
        /// </summary>
        /// <returns></returns>
        public static Object CancelUserLesson(string appoint_id, String book_sec_bits)
        {
            try
            {
                using HttpClient httpClient = new HttpClient();

                var uri = new System.Uri(RemoteUrl.UserLessonManager);


                // 时间戳
                DateTime startTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                var timespan = DateTime.UtcNow.Ticks - startTime.Ticks;
                long timestamp = timespan / TimeSpan.TicksPerMillisecond;

                // json
                Dictionary<String, String> param = new Dictionary<String, String>();
                ICryptUtil des = DependencyService.Get<ICryptUtil>();

                // header
                httpClient.DefaultRequestHeaders.Add("timestamp", timestamp.ToString());
                httpClient.DefaultRequestHeaders.Add("token", RemoteUrl.Token);

                // param
                param.Add("method", "5");
                // Cancelling sends appoint_id together with book_sec_bits; no user or coach id is
                // included.
                param.Add("appoint_id", appoint_id);
                param.Add("book_sec_bits", book_sec_bits);

                String sParam = JsonConvert.SerializeObject(param);

                // sign
                httpClient.DefaultRequestHeaders.Add("sign", des.EncryptDES(sParam, Key.httpKey));

                var result = httpClient.PostAsync(uri, null);
                var conToken = result.Result.Content.ReadAsStringAsync();
                RemoteUrl.UpdateToken(result.Result);

                // 根据请求返回状态进行操作    
                HttpReturn back = JsonConvert.DeserializeObject<HttpReturn>(conToken.Result);

                // As with booking, the HttpReturn is returned without checking success.
                return back;
            }
            catch (Exception ex)
            {
                // obj receives ex.ToString(), which includes the exception type, message and stack
                // trace.
                return new HttpReturn
                {
                    success = "false",
                    obj = ex.ToString(),
                };
            }
        }

    }
}

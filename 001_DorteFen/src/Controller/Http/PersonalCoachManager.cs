/*
 * Queries the PersonalCoachManager endpoint for coaches at a gym, and for one coach's free time
 * sections on a given day. Both methods share one recipe: timestamp and token headers, plus a
 * parameter map encrypted with des.EncryptDES under Key.httpKey as the sign header. Each then
 * sends an empty POST, waits on the reply while blocking, and calls RemoteUrl.UpdateToken.
 * SearchCoach unpacks a successful obj into a PersonalCoach list, while SearchFreeSection hands
 * back the raw HttpReturn. Exceptions in either become an HttpReturn with success "false".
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
/// 
/// Desc: 个人教练管理
/// 
/// function list: 
/// search
/// 
/// </summary>

namespace DorteFen.Controller.Http
{
    class PersonalCoachManager
    {
        // 查询
        public static Object SearchCoach(User user, String gym_id)
        {
            try
            {
                using HttpClient httpClient = new HttpClient();

                var uri = new System.Uri(RemoteUrl.PersonalCoachManager);


                // 时间戳
                DateTime startTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                var timespan = DateTime.UtcNow.Ticks - startTime.Ticks;
                // Integer division by TicksPerMillisecond drops sub-millisecond ticks, so 19,999
                // ticks past the epoch count as 1 millisecond.
                long timestamp = timespan / TimeSpan.TicksPerMillisecond;

                // json
                Dictionary<String, String> param = new Dictionary<String, String>();
                // DependencyService supplies the platform's ICryptUtil. If none is registered, des
                // is null and the EncryptDES call below throws, which the catch converts.
                ICryptUtil des = DependencyService.Get<ICryptUtil>();

                // header
                httpClient.DefaultRequestHeaders.Add("timestamp", timestamp.ToString());
                // The token header is read from RemoteUrl.Token at the moment of the call.
                httpClient.DefaultRequestHeaders.Add("token", RemoteUrl.Token);

                // param
                param.Add("method", "6");
                param.Add("gym_id", gym_id);

                String sParam = JsonConvert.SerializeObject(param);

                // sign
                httpClient.DefaultRequestHeaders.Add("sign", des.EncryptDES(sParam, Key.httpKey));

                // PostAsync gets no content, so the server receives the parameters only through
                // the encrypted sign header.
                var result = httpClient.PostAsync(uri, null);
                var conToken = result.Result.Content.ReadAsStringAsync();
                // The response goes to UpdateToken before its body is parsed, so that step runs
                // even if parsing fails.
                RemoteUrl.UpdateToken(result.Result);

                // If the body parses to null, the success check below throws
                // NullReferenceException, and the catch turns it into an HttpReturn.
                HttpReturn back = JsonConvert.DeserializeObject<HttpReturn>(conToken.Result);

                // 根据请求返回状态进行操作    
                if (!back.success.Equals("true"))
                {
                    // A non-"true" success and an empty obj both yield null, while a thrown
                    // exception yields an HttpReturn, so callers must check the returned type.
                    return null;
                }

                String obj = back.obj;

                if (String.IsNullOrEmpty(obj))
                {
                    return null;
                }

                // obj holds JSON text that JsonHelper turns into coaches; if it returns another
                // type, the cast throws and the catch reports it.
                return (List<PersonalCoach>)JsonHelper.DeserializeJsonToList<PersonalCoach>(obj);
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
        /// 请求教练某天空闲的时间段
        /// </summary>
        /// <param name="coach_id"></param>
        /// <returns></returns>
        public static Object SearchFreeSection(string coach_id, DateTime theDate)
        {
            try
            {
                using HttpClient httpClient = new HttpClient();

                var uri = new System.Uri(RemoteUrl.PersonalCoachManager);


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
                param.Add("method", "10");
                param.Add("coach_id", coach_id);
                // free_day carries only the date part as zero-padded year-month-day, so any time
                // of day in theDate is dropped.
                param.Add("free_day", theDate.ToString("yyyy-MM-dd"));

                String sParam = JsonConvert.SerializeObject(param);

                // sign
                httpClient.DefaultRequestHeaders.Add("sign", des.EncryptDES(sParam, Key.httpKey));

                var result = httpClient.PostAsync(uri, null);
                var conToken = result.Result.Content.ReadAsStringAsync();
                RemoteUrl.UpdateToken(result.Result);

                // 根据请求返回状态进行操作    
                HttpReturn back = JsonConvert.DeserializeObject<HttpReturn>(conToken.Result);

                // The reply is returned as parsed, so the caller checks success and reads obj
                // itself.
                return back;
            }
            catch (Exception ex)
            {
                // obj receives ex.ToString(), which includes the exception type and stack trace.
                return new HttpReturn
                {
                    success = "false",
                    obj = ex.ToString(),
                };
            }
        }
    }
}

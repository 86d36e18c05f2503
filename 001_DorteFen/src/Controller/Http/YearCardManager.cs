/*
 * Handles year-card requests against the YearCardManager endpoint. DoFunction registers a card or
 * fetches one according to a method enum. SearchYearCard lists a user's cards, and
 * SearchGymYearCard queries a user's card at one gym. Each request sends a millisecond timestamp,
 * the current token and a sign header with the JSON encrypted by des.EncryptDES under Key.httpKey.
 * It posts no body, blocks on the reply and passes it to RemoteUrl.UpdateToken before parsing.
 * SearchYearCard converts a successful obj into a YearCard list, and the other calls return the
 * HttpReturn itself. Exceptions in any of them become an HttpReturn with success "false".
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
/// function list: 
/// 
/// SearchYearCard: 查询年卡
/// 
/// </summary>

namespace DorteFen.Controller.Http
{
    class YearCardManager
    {
        /// <summary>
        /// 处理年卡相关的业务
        /// </summary>
        /// <param name="card"></param>
        /// <param name="method"></param>
        /// <returns></returns>
        public static Object DoFunction(YearCard card, MethodType.YearCardManager_MethodType method)
        {
            try
            {
                using HttpClient httpClient = new HttpClient();

                var uri = new System.Uri(RemoteUrl.YearCardManager);


                // 时间戳
                DateTime startTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                var timespan = DateTime.UtcNow.Ticks - startTime.Ticks;
                // Integer division truncates, so 123,456,789 ticks since the epoch give 12,345
                // milliseconds.
                long timestamp = timespan / TimeSpan.TicksPerMillisecond;

                // json
                Dictionary<String, String> param = new Dictionary<String, String>();
                ICryptUtil des = DependencyService.Get<ICryptUtil>();

                // header
                httpClient.DefaultRequestHeaders.Add("timestamp", timestamp.ToString());
                // Timestamp and token are set before the switch so that both cases share them;
                // only the sign header depends on the branch.
                httpClient.DefaultRequestHeaders.Add("token", RemoteUrl.Token);

                // Each case builds its own map and sign header. Because a new HttpClient is
                // created per call, headers never accumulate across calls.
                switch (method)
                {
                    // Registration needs both user_id and gym_id from the card, and the method
                    // field is the enum's integer value as text.
                    case MethodType.YearCardManager_MethodType.YearCardManager_Register:
                        {
                            // params
                            param.Add("method", ((int)MethodType.YearCardManager_MethodType.YearCardManager_Register).ToString());
                            param.Add("user_id", card.user_id);
                            param.Add("gym_id", card.gym_id);

                            String sParam = JsonConvert.SerializeObject(param);

                            // sign
                            httpClient.DefaultRequestHeaders.Add("sign", des.EncryptDES(sParam, Key.httpKey));

                            var result = httpClient.PostAsync(uri, null);
                            var conToken = result.Result.Content.ReadAsStringAsync();
                            // The response goes to UpdateToken before parsing, so that step runs
                            // even if the body is malformed.
                            RemoteUrl.UpdateToken(result.Result);


                            // 根据请求返回状态进行操作    
                            HttpReturn back = JsonConvert.DeserializeObject<HttpReturn>(conToken.Result);

                            // The reply is returned as parsed, so the caller checks success and
                            // reads obj.
                            return back;
                        }


                    case MethodType.YearCardManager_MethodType.YearCardManager_GetCard:
                        {
                            // params
                            param.Add("method", ((int)MethodType.YearCardManager_MethodType.YearCardManager_GetCard).ToString());
                            // Fetching a card sends only user_id; the card's gym_id plays no part
                            // in this branch.
                            param.Add("user_id", card.user_id);

                            String sParam = JsonConvert.SerializeObject(param);

                            // sign
                            httpClient.DefaultRequestHeaders.Add("sign", des.EncryptDES(sParam, Key.httpKey));

                            var result = httpClient.PostAsync(uri, null);
                            var conToken = result.Result.Content.ReadAsStringAsync();
                            RemoteUrl.UpdateToken(result.Result);


                            // 根据请求返回状态进行操作    
                            HttpReturn back = JsonConvert.DeserializeObject<HttpReturn>(conToken.Result);

                            return back;
                        }

                    // Any other enum value returns null without sending a request.
                    default:
                        {
                            return null;
                        }
                }
            }
            catch (Exception ex)
            {
                // obj receives ex.ToString(), so its text includes the exception type and stack
                // trace.
                return new HttpReturn
                {
                    success = "false",
                    obj = ex.ToString(),
                };
            }
        }

        /// <summary>
        /// 请求用户年卡信息
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public static Object SearchYearCard(User user)
        {
            try
            {
                using HttpClient httpClient = new HttpClient();

                var uri = new System.Uri(RemoteUrl.YearCardManager);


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
                // The selector here is the literal "4" rather than a value taken from the enum,
                // and it is sent alongside the user's id.
                param.Add("user_id", user.id);

                String sParam = JsonConvert.SerializeObject(param);

                // sign
                httpClient.DefaultRequestHeaders.Add("sign", des.EncryptDES(sParam, Key.httpKey));

                var result = httpClient.PostAsync(uri, null);
                var conToken = result.Result.Content.ReadAsStringAsync();
                RemoteUrl.UpdateToken(result.Result);

                // If the body parses to null, the success check throws NullReferenceException,
                // which the catch converts.
                HttpReturn back = JsonConvert.DeserializeObject<HttpReturn>(conToken.Result);

                // 根据请求返回状态进行操作    
                if (!back.success.Equals("true"))
                {
                    // A failed success flag and an empty obj both yield null; only exceptions
                    // produce an HttpReturn.
                    return null;
                }

                String obj = back.obj;

                if (String.IsNullOrEmpty(obj))
                {
                    return null;
                }

                // obj is JSON text for the cards. A JsonHelper result of another type makes the
                // cast throw, which the catch reports.
                return (List<YearCard>)JsonHelper.DeserializeJsonToList<YearCard>(obj);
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
        /// 请求用户网馆年卡信息
        /// </summary>
        /// <param name="user_id"></param>
        /// <param name="gym_id"></param>
        /// <returns></returns>
        public static Object SearchGymYearCard(String user_id, String gym_id)
        {
            try
            {
                using HttpClient httpClient = new HttpClient();

                var uri = new System.Uri(RemoteUrl.YearCardManager);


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
                param.Add("method", "3");
                param.Add("user_id", user_id);
                // Both ids are sent as given, null included, and Newtonsoft.Json writes a null
                // value as JSON null.
                param.Add("gym_id", gym_id);

                String sParam = JsonConvert.SerializeObject(param);

                // sign
                httpClient.DefaultRequestHeaders.Add("sign", des.EncryptDES(sParam, Key.httpKey));

                var result = httpClient.PostAsync(uri, null);
                var conToken = result.Result.Content.ReadAsStringAsync();
                RemoteUrl.UpdateToken(result.Result);

                HttpReturn back = JsonConvert.DeserializeObject<HttpReturn>(conToken.Result);

                // Unlike SearchYearCard, this method does not unpack the reply, so callers read
                // success and obj themselves.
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


    }
}

/*
 * Fetches the push-notification list from the SysManager endpoint, starting three months before
 * today. The request carries a millisecond timestamp, the current token and a sign header holding
 * the encrypted JSON parameters, with an empty POST body. The response goes to
 * RemoteUrl.UpdateToken before the body is parsed. A successful obj becomes a PushInfo list and
 * other replies give null. Exceptions give an HttpReturn with success "false".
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
/// Desc：系统管理
/// 
/// function list: 
/// SearchPushInfo: 请求推送列表
/// 
/// </summary>

namespace DorteFen.Controller.Http
{
    class SysManager
    {
        /// <summary>
        /// 请求推送信息列表
        /// </summary>
        public static Object SearchPushInfo()
        {
            try
            {
                using HttpClient httpClient = new HttpClient();

                var uri = new System.Uri(RemoteUrl.SysManager);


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
                param.Add("method", "0");
                // start_time is local time minus three calendar months, as a date only. AddMonths
                // clamps the day, so the 31st of a month maps to the last day of a shorter target
                // month.
                param.Add("start_time", DateTime.Now.AddMonths(-3).ToString("yyyy-MM-dd"));

                String sParam = JsonConvert.SerializeObject(param);

                // sign
                httpClient.DefaultRequestHeaders.Add("sign", des.EncryptDES(sParam, Key.httpKey));

                // There is no content; the start_time filter reaches the server only inside the
                // sign header.
                var result = httpClient.PostAsync(uri, null);
                var conToken = result.Result.Content.ReadAsStringAsync();
                RemoteUrl.UpdateToken(result.Result);

                HttpReturn back = JsonConvert.DeserializeObject<HttpReturn>(conToken.Result);

                // 根据请求返回状态进行操作    
                if (!back.success.Equals("true"))
                {
                    // null here means either a refusal or an empty list; only the catch path
                    // returns an HttpReturn.
                    return null;
                }

                String obj = back.obj;

                if (String.IsNullOrEmpty(obj))
                {
                    return null;
                }

                // If JsonHelper returns something other than a PushInfo list, the cast throws and
                // the catch reports it.
                return (List<PushInfo>)JsonHelper.DeserializeJsonToList<PushInfo>(obj);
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

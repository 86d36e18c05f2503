/*
 * Sends a payment order to the Alipay unify-order endpoint and returns the server's reply.
 * UnifyOrder builds timestamp, token and sign headers and posts with an empty body. It then blocks
 * the calling thread until the reply arrives. A failure reaches callers as an HttpReturn rather
 * than as an exception. StringToDictionary reuses the WeChat parser because both replies share one
 * text format.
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


namespace DorteFen.Controller.Http
{
    // 支付宝支付处理类
    public class AliPayManager
    {

        // string转Dicionary.
        public static Dictionary<String, Object> StringToDictionary(String value)
        {
            // 与微信的应答同一格式
            return WechatManager.StringToDictionary(value);
        }

        /// <summary>
        /// 支付宝请求统一下单
        /// </summary>
        /// <returns></returns>
        public static Object UnifyOrder(PayOrder order)
        {
            try
            {
                using HttpClient httpClient = new HttpClient();

                var uri = new System.Uri(RemoteUrl.AliPayUnifyOrder);


                // 时间戳
                DateTime startTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                // Milliseconds since the Unix epoch: the epoch's ticks are subtracted from
                // UtcNow's ticks and divided by TicksPerMillisecond (10,000). For example, 2.5
                // seconds past the epoch is 25,000,000 ticks, which gives 2500.
                var timespan = DateTime.UtcNow.Ticks - startTime.Ticks;
                long timestamp = timespan / TimeSpan.TicksPerMillisecond;

                // json
                Dictionary<String, String> param = new Dictionary<String, String>();
                ICryptUtil des = DependencyService.Get<ICryptUtil>();

                // header
                httpClient.DefaultRequestHeaders.Add("timestamp", timestamp.ToString());
                httpClient.DefaultRequestHeaders.Add("token", RemoteUrl.Token);

                // param
                param.Add("price", order.price);
                param.Add("user_id", order.user_id);
                // pay_type is sent as its integer enum value in string form, not as the enum name.
                param.Add("pay_type", ((int)order.pay_type).ToString());
                param.Add("gym_id", order.gym_id);

                // This JSON is the only carrier of price, user_id, pay_type and gym_id: it goes
                // out as the sign header, and PostAsync below sends no body.
                String sParam = JsonConvert.SerializeObject(param);

                // sign
                httpClient.DefaultRequestHeaders.Add("sign", sParam);

                var result = httpClient.PostAsync(uri, null);
                var conToken = result.Result.Content.ReadAsStringAsync();
                // The response goes to UpdateToken before the body is parsed, so that step runs
                // even if deserialization then throws.
                RemoteUrl.UpdateToken(result.Result);

                // 根据请求返回状态进行操作    
                HttpReturn back = JsonConvert.DeserializeObject<HttpReturn>(conToken.Result);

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

/*
 * Sends one POST to RemoteUrl.GymManager and reads its JSON answer as an HttpReturn. The body is
 * null: the params reach the server only as the sign header, which is their JSON DES-encrypted
 * under the HTTP key, sent next to a millisecond timestamp and the current token. Any exception
 * comes back as an HttpReturn with success "false" and the exception text in obj.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;
using DorteFen.Model.Entity;
using DorteFen.Utils;
using Xamarin.Forms;

namespace DorteFen.Controller.Http.Base
{
    /// <summary>
    /// Posts the params (their "method" included) to the gym servlet, signed as the managers sign.
    /// </summary>
    public class HttpRequest
    {
        public static object DoFunction(Dictionary<string, string> param)
        {
            try
            {
                using HttpClient httpClient = new HttpClient();
                DateTime startTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                // Ticks are 100 ns, so the tick difference divided by 10,000 gives milliseconds;
                // for example, 15,000,000 ticks give 1,500.
                long timestamp = (DateTime.UtcNow.Ticks - startTime.Ticks) / TimeSpan.TicksPerMillisecond;
                ICryptUtil des = DependencyService.Get<ICryptUtil>();
                httpClient.DefaultRequestHeaders.Add("timestamp", timestamp.ToString());
                httpClient.DefaultRequestHeaders.Add("token", RemoteUrl.Token);
                httpClient.DefaultRequestHeaders.Add("sign", des.EncryptDES(JsonConvert.SerializeObject(param), Key.httpKey));
                HttpResponseMessage response = httpClient.PostAsync(new Uri(RemoteUrl.GymManager), null).Result;
                RemoteUrl.UpdateToken(response);
                return JsonConvert.DeserializeObject<HttpReturn>(response.Content.ReadAsStringAsync().Result);
            }
            catch (Exception exp)
            {
                return new HttpReturn { success = "false", obj = exp.ToString() };
            }
        }
    }
}

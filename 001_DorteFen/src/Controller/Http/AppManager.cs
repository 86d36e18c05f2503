/*
 * Sends one blocking request to the AppManager endpoint for a User and a description, and picks
 * the remote operation from a MethodType.AppManager_MethodType value. Each call builds a fresh
 * HttpClient with a millisecond timestamp and the current token as headers. It then serializes a
 * dictionary of parameters to JSON, encrypts it with ICryptUtil.EncryptDES under Key.httpKey and
 * sends the result as the sign header of a POST whose body is null. The response goes to
 * RemoteUrl.UpdateToken and its body is parsed into an HttpReturn. Unsupported operations return
 * null, and any exception becomes an HttpReturn with success "false".
 */
using DorteFen.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using DorteFen.Model.Entity;
using Xamarin.Forms;

namespace DorteFen.Controller.Http
{
    class AppManager
    {
        public static object DoFunction(User user, string strDesc, MethodType.AppManager_MethodType method)
        {
            try
            {
                using HttpClient client = new HttpClient();
                Uri theUri = new Uri(RemoteUrl.AppManager);
                DateTime p_start = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                // Ticks count 100-nanosecond units, so dividing the distance from the Unix epoch
                // by 10000 gives milliseconds; for example, 15,000,000,000,000,000 ticks becomes
                // 1,500,000,000,000.
                long timesp = ((DateTime.UtcNow.Ticks - p_start.Ticks) / 10000);
                client.DefaultRequestHeaders.Add("timestamp", timesp.ToString());
                client.DefaultRequestHeaders.Add("token", RemoteUrl.Token);
                Dictionary<string, string> dic = new Dictionary<string, string>();

                // Resolved through Xamarin.Forms DependencyService, so a platform implementation
                // must be registered; without one crypter is null, the EncryptDES call throws, and
                // the catch reports the failure.
                ICryptUtil crypter = DependencyService.Get<ICryptUtil>();

                switch (method)
                {
                    case MethodType.AppManager_MethodType.AppManager_AddFeedback:
                        {
                            // The method field picks the server-side operation. The parameters
                            // travel only inside the encrypted sign header, because the POST body
                            // is null.
                            dic.Add("method", 0.ToString());
                            dic.Add("app_version", "");
                            dic.Add("title", "");
                            dic.Add("description", strDesc);
                            // user is dereferenced here, so a null user throws and comes back as a
                            // failed HttpReturn rather than an exception.
                            dic.Add("user_id", user.id);
                            string str = JsonConvert.SerializeObject(dic);
                            client.DefaultRequestHeaders.Add("sign", crypter.EncryptDES(str, Key.httpKey));
                            HttpResponseMessage response = client.PostAsync(theUri, null).Result;
                            Task<string> resultStr = response.Content.ReadAsStringAsync();
                            RemoteUrl.UpdateToken(response);
                            // resultStr.Result blocks until the body is read; a body that is not
                            // valid JSON makes DeserializeObject throw into the catch.
                            return JsonConvert.DeserializeObject<HttpReturn>(resultStr.Result);
                        }

                    case MethodType.AppManager_MethodType.AppManager_UploadFeedbackPhoto:
                        {
                            dic.Add("method", 1.ToString());
                            dic.Add("app_version", "");
                            dic.Add("title", "");
                            dic.Add("description", strDesc);
                            dic.Add("user_id", user.id);
                            
                            string str = JsonConvert.SerializeObject(dic);
                            client.DefaultRequestHeaders.Add("sign", crypter.EncryptDES(str, Key.httpKey));
                            HttpResponseMessage response = client.PostAsync(theUri, null).Result;
                            Task<string> resultStr = response.Content.ReadAsStringAsync();
                            RemoteUrl.UpdateToken(response);
                            return JsonConvert.DeserializeObject<HttpReturn>(resultStr.Result);
                        }
                    
                    case MethodType.AppManager_MethodType.AppManager_ShowSpecUI:
                        {
                            // This branch sends only the method code, so user and strDesc are
                            // never read and may be null.
                            dic.Add("method", 5.ToString());
                            string str = JsonConvert.SerializeObject(dic);
                            client.DefaultRequestHeaders.Add("sign", crypter.EncryptDES(str, Key.httpKey));
                            HttpResponseMessage response = client.PostAsync(theUri, null).Result;
                            Task<string> resultStr = response.Content.ReadAsStringAsync();
                            RemoteUrl.UpdateToken(response);
                            return JsonConvert.DeserializeObject<HttpReturn>(resultStr.Result);
                        }
                    
                    // These operations share the default branch, which returns null after the
                    // headers are set but before any request is sent.
                    case MethodType.AppManager_MethodType.AppManager_DownloadFeedbackPhoto:
                    case MethodType.AppManager_MethodType.AppManager_GetFeedbackPhotoList:
                    default:
                        {
                            //暂时不支持
                            return null;
                        }
                }

            }
            catch (Exception e)
            {
                // Any failure becomes an HttpReturn with success "false" and the exception text in
                // obj. That includes a network error that .Result rethrows wrapped in an
                // AggregateException.
                HttpReturn re = new HttpReturn();
                re.success = "false";
                re.obj = e.ToString();
                return re;
            }
        }
    }
}

/*
 * Performs the two login-stage requests against the Login endpoint, chosen by the method enum.
 * Both branches serialize a parameter map and sign it with des.EncryptDES under Key.httpKey. They
 * add a millisecond timestamp header, post synchronously and pass the response to
 * RemoteUrl.UpdateToken. The code-image branch returns an ImageSource built from the body, but
 * only when the JSON status in the response's param header reports success. The auto-login branch
 * returns the parsed HttpReturn body. Unmatched methods and unsuccessful image requests yield
 * null, and exceptions become an HttpReturn with success "false".
 */
using Newtonsoft.Json;
using DorteFen.Controller;
using DorteFen.Model.Entity;
using DorteFen.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Forms;




/// <summary>
/// 
/// Desc：已登录的访问
/// 
/// </summary>

namespace DorteFen.Controller.Http
{
    class Login
    {
        /// <summary>
        /// 处理登录的业务
        /// </summary>
        /// <param name="user"></param>
        /// <param name="method"></param>
        /// <returns></returns>
        public static Object DoFunction(User user, MethodType.Login_MethodType method)
        {
            try
            {
                // Neither branch adds a token header, unlike the requests in the other managers;
                // only timestamp and sign are set on this client.
                HttpClient httpClient = new HttpClient();

                var uri = new System.Uri(RemoteUrl.Login);


                // 时间戳
                DateTime startTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                var timespan = DateTime.UtcNow.Ticks - startTime.Ticks;
                long timestamp = timespan / TimeSpan.TicksPerMillisecond;

                // json
                Dictionary<String, String> param = new Dictionary<String, String>();
                ICryptUtil des = DependencyService.Get<ICryptUtil>();

                switch (method)
                {
                    case MethodType.Login_MethodType.Login_App_Get_WebCode_Token:
                        {
                            // The method field is the enum's integer value as text, so the server
                            // receives the same number that the case label tests.
                            param.Add("method", ((int)MethodType.Login_MethodType.Login_App_Get_WebCode_Token).ToString());

                            string sParam = JsonConvert.SerializeObject(param);

                            // header
                            httpClient.DefaultRequestHeaders.Add("sign", des.EncryptDES(sParam, Key.httpKey));
                            httpClient.DefaultRequestHeaders.Add("timestamp", timestamp.ToString());

                            // Here the JSON also travels as the request body, in addition to its
                            // encrypted form in the sign header.
                            var result = httpClient.PostAsync(uri,
                                new StringContent(sParam));

                            // The body is read as a stream rather than a string because, for this
                            // request, it holds image data while the status travels in a header.
                            var conToken = result.Result.Content.ReadAsStreamAsync();
                            RemoteUrl.UpdateToken(result.Result);

                            // Only a header whose key equals "param" exactly, compared
                            // case-sensitively, is parsed.
                            foreach (KeyValuePair<String, IEnumerable<String>> header in result.Result.Headers)
                            {
                                if (header.Key.Equals("param"))
                                {
                                    // Only the first value of the param header is used, and it
                                    // must be an HttpReturn JSON document.
                                    HttpReturn back = JsonConvert.DeserializeObject<HttpReturn>((header.Value).ElementAt(0));

                                    // 根据请求返回状态进行操作    
                                    if (back.success.Equals("true"))
                                    {
                                        // The factory hands back the stream task's result; the
                                        // image is decoded from it only when Xamarin.Forms invokes
                                        // the factory.
                                        ImageSource imageSource = ImageSource.FromStream(() =>
                                        {
                                            return conToken.Result;
                                        });

                                        return imageSource;
                                    }
                                }
                            }

                            // This is reached when no param header exists or its success is not
                            // "true"; control then falls to the null return below.
                            break;
                        }
                    case MethodType.Login_MethodType.Login_App_Auto_Login_Token:
                        {
                            // param
                            param.Add("method", ((int)MethodType.Login_MethodType.Login_App_Auto_Login_Token).ToString());
                            param.Add("phone", user.phone);
                            // The password field is filled from user.sign.
                            param.Add("password", user.sign);

                            string sParam = JsonConvert.SerializeObject(param);

                            // header
                            httpClient.DefaultRequestHeaders.Add("sign", des.EncryptDES(sParam, Key.httpKey));
                            httpClient.DefaultRequestHeaders.Add("timestamp", timestamp.ToString());

                            // Unlike the image branch, no body is posted; the parameters reach the
                            // server only inside the encrypted sign header.
                            var result = httpClient.PostAsync(uri, null);
                            var conToken = result.Result.Content.ReadAsStringAsync();
                            RemoteUrl.UpdateToken(result.Result);


                            // 根据请求返回状态进行操作    
                            HttpReturn back = JsonConvert.DeserializeObject<HttpReturn>(conToken.Result);

                            return back;
                        }

                }


                // This is reached by the break above and by any method value without a matching
                // case.
                return null;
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

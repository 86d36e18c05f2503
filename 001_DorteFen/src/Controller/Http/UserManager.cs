/*
 * Sends one user-account request, chosen by the method enum, to a single remote endpoint and turns
 * the reply into a result. Every branch gathers its parameters, including the numeric method code,
 * in a string dictionary, serializes it to JSON and sends it only as the DES-encrypted "sign"
 * header, next to "timestamp" and "token" headers. The POST body is empty except in the head photo
 * upload. Each response is handed to RemoteUrl.UpdateToken. Callers get an HttpReturn, a typed
 * list, null, or an HttpReturn with success "false" when anything throws.
 */
namespace DorteFen.Controller.Http
{
    using Xamarin.Forms.ImagePicker;
    using Model.Entity;
    using Newtonsoft.Json;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using Utils;
    using Xamarin.Forms;

    class UserManager
    {
        /// <summary>
        /// The caller's user supplies the parameters, and in the SMS-verify and register branches
        /// it is also written back with the reply's sign header. Every .Result blocks the calling
        /// thread until the request and its body are done.
        /// </summary>
        public static Object DoFunction(User user, MethodType.UserManager_MethodType method)
        {
            try
            {
                using HttpClient httpClient = new HttpClient();
                // A new client per call means the headers added below start empty each time, so
                // each request carries exactly one sign header.
                Uri requestUri = new Uri(RemoteUrl.UserManager);

                // Milliseconds since the Unix epoch: a tick is 100 ns, so dividing the tick
                // difference by 10,000 gives milliseconds; one second after the epoch is
                // 10,000,000 ticks, giving 1000.
                DateTime curDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                DateTime dtNow = System.DateTime.UtcNow;
                long timeStamp = (dtNow.Ticks - curDateTime.Ticks) / 10000;

                // Holds the request parameters; the server receives them only inside the encrypted
                // sign header, not as a body.
                Dictionary<String, String> dMap = new Dictionary<string, string>();
                // DependencyService returns null when no implementation is registered; the sign
                // step would then throw, and the catch below turns that into a failed HttpReturn.
                var cryptUtil = DependencyService.Get<ICryptUtil>();
                //添加时间戳
                httpClient.DefaultRequestHeaders.Add("timestamp", timeStamp.ToString());
                httpClient.DefaultRequestHeaders.Add("token", RemoteUrl.Token);

                switch (method)
                {
                    case MethodType.UserManager_MethodType.UserManager_VerifyWebCode:
                        // The method code is the enum's integer value as text, so the JSON looks
                        // like {"method":"<n>","vcode":"..."}.
                        dMap.Add("method", ((int)method).ToString());
                        dMap.Add("vcode", user.webcode);
                        var str_VerifyWebCode = JsonConvert.SerializeObject(dMap);
                        //添加签名
                        httpClient.DefaultRequestHeaders.Add("sign", cryptUtil.EncryptDES(str_VerifyWebCode, Key.httpKey));

                        // Null content means the POST carries no body; all request data travels in
                        // the headers.
                        var response1 = httpClient.PostAsync(requestUri, null).Result;
                        var result1 = response1.Content.ReadAsStringAsync();
                        //更新token
                        RemoteUrl.UpdateToken(response1);
                        // The body text is parsed as HttpReturn whatever the HTTP status; a
                        // non-JSON body makes deserialization throw and ends in the catch.
                        return JsonConvert.DeserializeObject<HttpReturn>(result1.Result);
                    case MethodType.UserManager_MethodType.UserManager_GetSMSCode:
                        dMap.Add("method", ((int)method).ToString());
                        dMap.Add("phone", user.phone);
                        dMap.Add("ukey", user.ukey);
                        var str_GetSMSCode = JsonConvert.SerializeObject(dMap);
                        //添加签名
                        httpClient.DefaultRequestHeaders.Add("sign", cryptUtil.EncryptDES(str_GetSMSCode, Key.httpKey));

                        var response2 = httpClient.PostAsync(requestUri, null).Result;
                        var result2 = response2.Content.ReadAsStringAsync();
                        //更新token
                        RemoteUrl.UpdateToken(response2);
                        return JsonConvert.DeserializeObject<HttpReturn>(result2.Result);
                    case MethodType.UserManager_MethodType.UserManager_VerifySMSCode:
                        dMap.Add("method", ((int)method).ToString());
                        dMap.Add("phone", user.phone);
                        dMap.Add("code", user.smscode);
                        dMap.Add("ukey", user.ukey);
                        var str_VerifySMSCode = JsonConvert.SerializeObject(dMap);
                        //添加签名
                        httpClient.DefaultRequestHeaders.Add("sign", cryptUtil.EncryptDES(str_VerifySMSCode, Key.httpKey));

                        var response3 = httpClient.PostAsync(requestUri, null).Result;
                        //解析header
                        System.Collections.Generic.IEnumerator<System.Collections.Generic.KeyValuePair<string, IEnumerable<string>>> caseEnumerator = response3.Headers.GetEnumerator();
                        // A hand-written foreach over the response headers; the finally disposes
                        // the enumerator even if reading a header throws.
                        try
                        {
                            while (caseEnumerator.MoveNext())
                            {
                                System.Collections.Generic.KeyValuePair<string, IEnumerable<string>> header = caseEnumerator.Current;
                                // The key comparison is ordinal and case-sensitive, so only a
                                // header named exactly sign is taken; if none is present,
                                // user.sign keeps its earlier value.
                                if (header.Key.Equals("sign"))
                                {
                                    // Only the first value of the header is kept, and it is stored
                                    // on the caller's User, so the object passed in changes as a
                                    // side effect.
                                    user.sign = header.Value.ElementAt(0);
                                }
                            }
                        }
                        finally
                        {
                            if ((caseEnumerator != null))
                            {
                                caseEnumerator.Dispose();
                            }
                        }
                        var result3 = response3.Content.ReadAsStringAsync();
                        //更新token
                        RemoteUrl.UpdateToken(response3);
                        return JsonConvert.DeserializeObject<HttpReturn>(result3.Result);

                    case MethodType.UserManager_MethodType.UserManager_Register:
                        dMap.Add("method", ((int)method).ToString());
                        dMap.Add("phone", user.phone);
                        dMap.Add("nick_name", user.nick_name);
                        dMap.Add("ukey", user.ukey);
                        //非必输项
                        if (!string.IsNullOrEmpty(user.sex)) dMap.Add("sex", user.sex);
                        if (!string.IsNullOrEmpty(user.height)) dMap.Add("height", user.height);
                        if (!string.IsNullOrEmpty(user.weight)) dMap.Add("weight", user.weight);
                        if (!string.IsNullOrEmpty(user.birthday)) dMap.Add("birthday", user.birthday);

                        var str_Register = JsonConvert.SerializeObject(dMap);
                        //添加签名
                        httpClient.DefaultRequestHeaders.Add("sign", cryptUtil.EncryptDES(str_Register, Key.httpKey));

                        // Same header scan as the SMS verification branch: a sign header in the
                        // reply overwrites user.sign.
                        var response4 = httpClient.PostAsync(requestUri, null).Result;
                        //解析header
                        System.Collections.Generic.IEnumerator<System.Collections.Generic.KeyValuePair<string, IEnumerable<string>>> caseEnumerator1 = response4.Headers.GetEnumerator();
                        try
                        {
                            while (caseEnumerator1.MoveNext())
                            {
                                System.Collections.Generic.KeyValuePair<string, IEnumerable<string>> header = caseEnumerator1.Current;
                                if (header.Key.Equals("sign"))
                                {
                                    user.sign = header.Value.ElementAt(0);
                                }
                            }
                        }
                        finally
                        {
                            if ((caseEnumerator1 != null))
                            {
                                caseEnumerator1.Dispose();
                            }
                        }
                        //更新token
                        RemoteUrl.UpdateToken(response4);
                        return JsonConvert.DeserializeObject<HttpReturn>(response4.Content.ReadAsStringAsync().Result);
                    case MethodType.UserManager_MethodType.UserManager_UploadHeadPhoto:
                        dMap.Add("method", ((int)method).ToString());
                        // The signed JSON holds only method and id; the image bytes are not part
                        // of the signature.
                        dMap.Add("id", user.id);

                        var str_UploadHeadPhoto = JsonConvert.SerializeObject(dMap);
                        //添加签名
                        httpClient.DefaultRequestHeaders.Add("sign", cryptUtil.EncryptDES(str_UploadHeadPhoto, Key.httpKey));
                        // Converts the image source of user.headimg to a JPEG stream through the
                        // image picker service; a null headimg or an unregistered service throws
                        // and comes back as a failed HttpReturn.
                        Stream jpgStream = Xamarin.Forms.DependencyService.Get<IImagePickerService>().ImageSourceUtility.ToJpegStreamAsync(user.headimg.Source).Result;

                        // The JPEG bytes are sent as the raw POST body.
                        var response5 = httpClient.PostAsync(requestUri, new StreamContent(jpgStream)).Result;
                        var result5 = response5.Content.ReadAsStringAsync();

                        //更新token
                        RemoteUrl.UpdateToken(response5);
                        return JsonConvert.DeserializeObject<HttpReturn>(result5.Result);

                    case MethodType.UserManager_MethodType.UserManager_GetDetail:
                        dMap.Add("method", ((int)method).ToString());
                        // The detail lookup is keyed by phone, while the history and balance
                        // branches use user.id.
                        dMap.Add("phone", user.phone);

                        var str_GetDetail = JsonConvert.SerializeObject(dMap);
                        //添加签名
                        httpClient.DefaultRequestHeaders.Add("sign", cryptUtil.EncryptDES(str_GetDetail, Key.httpKey));

                        var response6 = httpClient.PostAsync(requestUri, null).Result;
                        var result6 = response6.Content.ReadAsStringAsync();
                        //更新token
                        RemoteUrl.UpdateToken(response6);
                        return JsonConvert.DeserializeObject<HttpReturn>(result6.Result);

                    case MethodType.UserManager_MethodType.UserManager_CheckinHis:
                        dMap.Add("method", ((int)method).ToString());
                        dMap.Add("user_id", user.id);
                        // Start of a three-month window in local time, date only; AddMonths clamps
                        // to the target month's last day when the current day does not exist
                        // there.
                        dMap.Add("start_time", System.DateTime.Now.AddMonths(-3).ToString("yyyy-MM-dd"));

                        var str_CheckinHis = JsonConvert.SerializeObject(dMap);
                        //添加签名
                        httpClient.DefaultRequestHeaders.Add("sign", cryptUtil.EncryptDES(str_CheckinHis, Key.httpKey));

                        var response9 = httpClient.PostAsync(requestUri, null).Result;
                        var result9 = response9.Content.ReadAsStringAsync();
                        //更新token
                        RemoteUrl.UpdateToken(response9);
                        HttpReturn httpReturn = JsonConvert.DeserializeObject<HttpReturn>(result9.Result);
                        // success is compared with the exact string "true", so "True" or "false"
                        // give null; a null success throws here and ends in the catch as a failed
                        // HttpReturn.
                        if (!httpReturn.success.Equals("true"))
                        {
                            return null;
                        }
                        // obj carries the records as a JSON string nested inside the outer reply,
                        // so it is parsed a second time.
                        string result = httpReturn.obj;

                        if (string.IsNullOrEmpty(result))
                        {
                            return null;
                        }
                        // On success this branch yields whatever JsonHelper builds from obj, a
                        // list rather than an HttpReturn.
                        return JsonHelper.DeserializeJsonToList<CheckinHis>(result);
                    case MethodType.UserManager_MethodType.UserManager_UpdateDetail:
                        // Every field is sent even when null or empty, so unset fields reach the
                        // server as JSON null values, not as missing keys.
                        dMap.Add("method", ((int)method).ToString());
                        dMap.Add("phone", user.phone);
                        dMap.Add("id", user.id);
                        dMap.Add("nick_name", user.nick_name);
                        dMap.Add("height", user.height);
                        dMap.Add("weight", user.weight);
                        dMap.Add("sex", user.sex);
                        dMap.Add("address", user.address);
                        dMap.Add("birthday", user.birthday);
                        dMap.Add("city", user.city);
                        dMap.Add("introduction", user.introduction);

                        var str_UpdateDetail = JsonConvert.SerializeObject(dMap);
                        //添加签名
                        httpClient.DefaultRequestHeaders.Add("sign", cryptUtil.EncryptDES(str_UpdateDetail, Key.httpKey));

                        var response7 = httpClient.PostAsync(requestUri, null).Result;
                        var result7 = response7.Content.ReadAsStringAsync();
                        //更新token
                        RemoteUrl.UpdateToken(response7);
                        return JsonConvert.DeserializeObject<HttpReturn>(result7.Result);
                    // The four QQ and WeChat bind and unbind cases send nothing; break leads to
                    // the null returned after the switch.
                    case MethodType.UserManager_MethodType.UserManager_BindQQ:

                        break;
                    case MethodType.UserManager_MethodType.UserManager_BindWechat:

                        break;
                    case MethodType.UserManager_MethodType.UserManager_UnBindQQ:

                        break;
                    case MethodType.UserManager_MethodType.UserManager_UnBindWechat:

                        break;
                    case MethodType.UserManager_MethodType.UserManager_GetRemainMoney:

                        dMap.Add("method", ((int)method).ToString());
                        // The balance is returned as the raw HttpReturn, leaving obj for the
                        // caller to parse.
                        dMap.Add("user_id", user.id);

                        var str_GetRemainMoney = JsonConvert.SerializeObject(dMap);
                        //添加签名
                        httpClient.DefaultRequestHeaders.Add("sign", cryptUtil.EncryptDES(str_GetRemainMoney, Key.httpKey));

                        var response10 = httpClient.PostAsync(requestUri, null).Result;
                        var result10 = response10.Content.ReadAsStringAsync();
                        //更新token
                        RemoteUrl.UpdateToken(response10);
                        return JsonConvert.DeserializeObject<HttpReturn>(result10.Result);
                    case MethodType.UserManager_MethodType.UserManager_SpendDetail:

                        dMap.Add("method", ((int)method).ToString());
                        dMap.Add("user_id", user.id);
                        // Here and in IntegralHis the window is the last 30 days, shorter than the
                        // three months used for check-ins.
                        dMap.Add("start_time", System.DateTime.Now.AddDays(-30).ToString("yyyy-MM-dd"));

                        var str_SpendDetail = JsonConvert.SerializeObject(dMap);
                        //添加签名
                        httpClient.DefaultRequestHeaders.Add("sign", cryptUtil.EncryptDES(str_SpendDetail, Key.httpKey));

                        var response11 = httpClient.PostAsync(requestUri, null).Result;
                        var result11 = response11.Content.ReadAsStringAsync();
                        //更新token
                        RemoteUrl.UpdateToken(response11);
                        HttpReturn httpReturn1 = JsonConvert.DeserializeObject<HttpReturn>(result11.Result);
                        // Same success and empty-obj checks as the check-in branch, giving null on
                        // either.
                        if (!httpReturn1.success.Equals("true"))
                        {
                            return null;
                        }
                        string spendResult = httpReturn1.obj;

                        if (string.IsNullOrEmpty(spendResult))
                        {
                            return null;
                        }
                        return JsonHelper.DeserializeJsonToList<SpendDetail>(spendResult);
                    case MethodType.UserManager_MethodType.UserManager_IntegralHis:

                        dMap.Add("method", ((int)method).ToString());
                        dMap.Add("user_id", user.id);
                        dMap.Add("start_time", System.DateTime.Now.AddDays(-30).ToString("yyyy-MM-dd"));

                        var str_IntegralHis = JsonConvert.SerializeObject(dMap);
                        //添加签名
                        httpClient.DefaultRequestHeaders.Add("sign", cryptUtil.EncryptDES(str_IntegralHis, Key.httpKey));

                        var response12 = httpClient.PostAsync(requestUri, null).Result;
                        var result12 = response12.Content.ReadAsStringAsync();
                        //更新token
                        RemoteUrl.UpdateToken(response12);
                        HttpReturn httpReturn2 = JsonConvert.DeserializeObject<HttpReturn>(result12.Result);
                        if (!httpReturn2.success.Equals("true"))
                        {
                            return null;
                        }
                        string integralResult = httpReturn2.obj;

                        if (string.IsNullOrEmpty(integralResult))
                        {
                            return null;
                        }
                        return JsonHelper.DeserializeJsonToList<IntegralHis>(integralResult);
                    // Any enum value not listed also reaches the null at the end.
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                // Every failure, from network errors to JSON parsing and null fields on user,
                // comes back as data: success "false" with the full exception text in obj, rather
                // than as a thrown exception.
                return new HttpReturn { success = "false", obj = e.ToString() };
            }
            // Reached only from the cases that break out of the switch.
            return null;
        }
    }
}

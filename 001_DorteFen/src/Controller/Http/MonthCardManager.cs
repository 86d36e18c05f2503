/*
 * Client calls for the month-card endpoint, built on the same request pattern as GymManager: each
 * call sets the timestamp and token headers, adds a "method" code and its ids to a dictionary,
 * sends that dictionary encrypted in the sign header of an empty POST, refreshes the shared token
 * from the reply, and deserializes an HttpReturn. SearchAllMonthCard further parses the reply into
 * a MonthCard list, while the other calls return the HttpReturn as is. Exceptions are returned as
 * HttpReturn objects with success "false" and the exception text in obj.
 */
using Newtonsoft.Json;
using DorteFen.Model.Entity;
using DorteFen.Utils;
using System;
using System.Collections.Generic;
using System.Net.Http;
using Xamarin.Forms;

namespace DorteFen.Controller.Http
{
    class MonthCardManager
    {
        /// <summary>
        /// Unlike GymManager.DoFunction, this method writes the "method" code into param itself and
        /// takes its ids from the card. Register sends code 0 with the card's user_id and gym_id
        /// and returns the raw reply.
        /// </summary>
        public static Object DoFunction(MonthCard card,MethodType.MonthCardManager_MethodType method)
        {
            try
            {
                using HttpClient httpClient = new HttpClient();
                Uri uriClient = new Uri(RemoteUrl.MonthCardManager);
                DateTime startTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                long timestamp = (DateTime.UtcNow.Ticks - startTime.Ticks) / 10000;//计算时间戳,表示是第几个tick，精确到毫秒
                Dictionary<string, string> param = new Dictionary<string, string>();
                ICryptUtil cryptUtil = DependencyService.Get<ICryptUtil>();
                //添加头部信息,不能添加QueryString
                httpClient.DefaultRequestHeaders.Add("timestamp", timestamp.ToString());
                httpClient.DefaultRequestHeaders.Add("token", RemoteUrl.Token);
                // Methods without a case here send nothing and fall through to return null.
                switch (method)
                {
                    case MethodType.MonthCardManager_MethodType.MonthCardManager_Register:
                        param.Add("method", ((int)MethodType.MonthCardManager_MethodType.MonthCardManager_Register).ToString());
                        param.Add("user_id", card.user_id);
                        param.Add("gym_id", card.gym_id);
                        //头部加sign
                        string signUrl = JsonConvert.SerializeObject(param);
                        httpClient.DefaultRequestHeaders.Add("sign", cryptUtil.EncryptDES(signUrl, Key.httpKey));
                        HttpResponseMessage responseRegister = httpClient.PostAsync(uriClient, null).Result;
                        var taskRegister = responseRegister.Content.ReadAsStringAsync();
                        //更新token
                        RemoteUrl.UpdateToken(responseRegister);
                        HttpReturn retRegister = JsonConvert.DeserializeObject<HttpReturn>(taskRegister.Result);
                        return retRegister;
                    // This path sends code 3 with only the card's user_id and no gym_id, then
                    // returns the reply unchecked.
                    case MethodType.MonthCardManager_MethodType.MonthCardManager_GetCard:
                    case MethodType.MonthCardManager_MethodType.MonthCardManager_Update:
                        param.Add("method", ((int)MethodType.MonthCardManager_MethodType.MonthCardManager_GetCard).ToString());
                        param.Add("user_id", card.user_id);
                        //头部加sign
                        string signUrl1 = JsonConvert.SerializeObject(param);
                        httpClient.DefaultRequestHeaders.Add("sign", cryptUtil.EncryptDES(signUrl1, Key.httpKey));
                        HttpResponseMessage responseSearchOne = httpClient.PostAsync(uriClient, null).Result;
                        var taskSearchOne = responseSearchOne.Content.ReadAsStringAsync();
                        //更新token
                        RemoteUrl.UpdateToken(responseSearchOne);
                        var retSearchOne = JsonConvert.DeserializeObject<HttpReturn>(taskSearchOne.Result);
                        return retSearchOne;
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
        /// 搜索指定用户所有月卡
        /// </summary>
        /// <param name="user">用户</param>
        /// <returns></returns>
        public static Object SearchAllMonthCard(User user)
        {
            // Sends code 4 with the user's id and parses a successful obj into MonthCard entries.
            // An empty obj and a reply whose success is not "true" both end in null, while an
            // exception returns an HttpReturn.
            try
            {
                using HttpClient httpClient = new HttpClient();
                Uri uriClient = new Uri(RemoteUrl.MonthCardManager);
                DateTime startTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                long timestamp = (DateTime.UtcNow.Ticks - startTime.Ticks) / 10000;//计算时间戳,表示是第几个tick，精确到毫秒
                Dictionary<string, string> param = new Dictionary<string, string>();
                ICryptUtil cryptUtil = DependencyService.Get<ICryptUtil>();
                //添加头部信息,不能添加QueryString
                httpClient.DefaultRequestHeaders.Add("timestamp", timestamp.ToString());
                httpClient.DefaultRequestHeaders.Add("token", RemoteUrl.Token);
                param.Add("method", ((int)MethodType.MonthCardManager_MethodType.MonthCardManager_GetCardList).ToString());
                param.Add("user_id", user.id);

                //头部加sign
                string signUrl = JsonConvert.SerializeObject(param);
                httpClient.DefaultRequestHeaders.Add("sign", cryptUtil.EncryptDES(signUrl, Key.httpKey));
                HttpResponseMessage responseGetList = httpClient.PostAsync(uriClient, null).Result;
                var taskGetList = responseGetList.Content.ReadAsStringAsync();
                //更新token
                RemoteUrl.UpdateToken(responseGetList);
                HttpReturn retGetList = JsonConvert.DeserializeObject<HttpReturn>(taskGetList.Result);
                // The comparison is with the string "true", so a missing success field throws and
                // is caught below.
                if (retGetList.success.Equals("true"))
                {
                    string arrayInfo = retGetList.obj;
                    if (string.IsNullOrEmpty(arrayInfo))
                    {
                        return null;
                    }
                    List<MonthCard> ret = JsonHelper.DeserializeJsonToList<MonthCard>(arrayInfo);
                    return ret;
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
        /// 搜索指定用户指定场馆的包卡月
        /// </summary>
        /// <param name="user_id"></param>
        /// <param name="gym_id"></param>
        public static Object SearchGymMonthCard(string user_id,string gym_id)
        {
            // Sends code 3 with both user_id and gym_id, so the server can single out one user's
            // card at one gym. Both the try and the catch return, which is why no return follows
            // them. The HttpReturn comes back without its success field being checked.
            try
            {
                using HttpClient httpClient = new HttpClient();
                Uri uriClient = new Uri(RemoteUrl.MonthCardManager);
                DateTime startTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                long timestamp = (DateTime.UtcNow.Ticks - startTime.Ticks) / 10000;//计算时间戳,表示是第几个tick，精确到毫秒
                Dictionary<string, string> param = new Dictionary<string, string>();
                ICryptUtil cryptUtil = DependencyService.Get<ICryptUtil>();
                //添加头部信息,不能添加QueryString
                httpClient.DefaultRequestHeaders.Add("timestamp", timestamp.ToString());
                httpClient.DefaultRequestHeaders.Add("token", RemoteUrl.Token);
                param.Add("method", ((int)MethodType.MonthCardManager_MethodType.MonthCardManager_GetCard).ToString());
                param.Add("user_id", user_id);
                param.Add("gym_id", gym_id);
                //头部加sign
                string signUrl = JsonConvert.SerializeObject(param);
                httpClient.DefaultRequestHeaders.Add("sign", cryptUtil.EncryptDES(signUrl, Key.httpKey));
                HttpResponseMessage responseGetCard = httpClient.PostAsync(uriClient, null).Result;
                var taskGetCard = responseGetCard.Content.ReadAsStringAsync();
                //更新token
                RemoteUrl.UpdateToken(responseGetCard);
                var retGetCard = JsonConvert.DeserializeObject<HttpReturn>(taskGetCard.Result);
                return retGetCard;
            }
            catch (Exception exp)
            {
                HttpReturn ret = new HttpReturn();
                ret.success = "false";
                ret.obj = (exp.ToString());
                return ret;
            }
          
        }

    }
}

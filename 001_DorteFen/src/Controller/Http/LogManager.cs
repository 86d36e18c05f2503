/*
 * Sends one log entry for a User to the file server's LogManager servlet and returns nothing to
 * the caller. It looks up and caches RemoteUrl.FileUrl the same way FileManager does. It then
 * posts with an empty body, while phone, id, content and the numeric level travel as JSON in the
 * sign header, with non-ASCII text escaped. Any exception is caught and dropped, so a failed
 * upload leaves no trace for the caller.
 */
using DorteFen.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using DorteFen.Model.Entity;

namespace DorteFen.Controller.Http
{
    public class LogManager
    {
        public static void UploadLog(User user, LogLevel.Log_Level level, string logContent)
        {
            try
            {
                using HttpClient client = new HttpClient();
                Uri theUri = new Uri(RemoteUrl.FileManager);
                DateTime p_start = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                long timesp = ((DateTime.UtcNow.Ticks - p_start.Ticks) / 10000);
                client.DefaultRequestHeaders.Add("timestamp", timesp.ToString());
                Dictionary<string, string> dic = new Dictionary<string, string>();

                client.DefaultRequestHeaders.Add("token", RemoteUrl.Token);
                client.DefaultRequestHeaders.Add("sign", "fake");

                /* 获取文件服务器地址 */
                if (RemoteUrl.FileUrl == null)
                {
                    HttpResponseMessage response = client.PostAsync(theUri, null).Result;
                    Task<string> resultStr = response.Content.ReadAsStringAsync();
                    HttpReturn obj = JsonConvert.DeserializeObject<HttpReturn>(resultStr.Result);
                    if (obj.success.Equals("true"))
                    {
                        JsonSerializerSettings settings = new JsonSerializerSettings();
                        settings.NullValueHandling = NullValueHandling.Ignore; //是否去除空值
                        RemoteUrl.FileUrl = obj.obj;
                    }
                }

                client.DefaultRequestHeaders.Remove("sign");

                theUri = new Uri(RemoteUrl.FileUrl + "/servlet/LogManager");
                dic.Add("phone", user.phone);
                dic.Add("id", user.id);
                dic.Add("content", logContent);
                // The level goes as its enum number; for example, Log_Level.WARN becomes "4".
                dic.Add("level", ((int)level).ToString());
                string str = JsonConvert.SerializeObject(dic, new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeNonAscii });
                // Unlike AppManager and FileManager, this sign is the serialized JSON itself, with
                // no EncryptDES step.
                client.DefaultRequestHeaders.Add("sign", str);
                HttpResponseMessage httpResponse = client.PostAsync(theUri, null).Result;
                Task<string> resultStr2 = httpResponse.Content.ReadAsStringAsync();
                // The body task is never awaited; the response is used only for the token update.
                RemoteUrl.UpdateToken(httpResponse);
            }
            catch (Exception e)
            {
                // The exception text is stored in a local and then discarded, so the caller cannot
                // tell that an upload failed.
                String s = e.ToString();
            }
        }
    }
}

/*
 * Uploads an image for a User to the file server, and looks up that server's address on first use.
 * A fresh HttpClient gets timestamp and token headers plus a fixed sign value. While
 * RemoteUrl.FileUrl is null, it posts to RemoteUrl.FileManager and caches the returned obj as
 * FileUrl, the same static that LogManager reads and fills. The fixed sign is then removed. The
 * request goes to FileUrl plus /servlet/FileManager, with the DES-encrypted JSON parameters as the
 * new sign header and the image as the whole body. Only the feedback-media and user-head
 * operations upload; the others return null, and failures come back as an HttpReturn with success
 * "false".
 */
using DorteFen.Utils;
using DorteFen.Model.Entity;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.ImagePicker;

namespace DorteFen.Controller.Http
{
    class FileManager
    {
        public static object DoFunction(User user, FileProperty file, MethodType.FileManager_MethodType method)
        {
            try
            {
                using HttpClient client = new HttpClient();
                Uri theUri = new Uri(RemoteUrl.FileManager);
                DateTime p_start = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                long timesp = ((DateTime.UtcNow.Ticks - p_start.Ticks) / 10000);
                client.DefaultRequestHeaders.Add("timestamp", timesp.ToString());
                client.DefaultRequestHeaders.Add("token", RemoteUrl.Token);
                // Only the address lookup below is sent with this fixed value; it is removed
                // before the operation's own sign is added.
                client.DefaultRequestHeaders.Add("sign", "fake");
                Dictionary<string, string> dic = new Dictionary<string, string>();

                ICryptUtil crypter = DependencyService.Get<ICryptUtil>();

                /* 获取文件服务器地址 */
                if (RemoteUrl.FileUrl == null)
                {
                    HttpResponseMessage response = client.PostAsync(theUri, null).Result;
                    Task<string> resultStr = response.Content.ReadAsStringAsync();
                    HttpReturn obj = JsonConvert.DeserializeObject<HttpReturn>(resultStr.Result);
                    // A null success in the reply throws here into the catch. A value other than
                    // "true" leaves FileUrl null, so the next call repeats the lookup.
                    if (obj.success.Equals("true"))
                    {
                        JsonSerializerSettings settings = new JsonSerializerSettings();
                        settings.NullValueHandling = NullValueHandling.Ignore; //是否去除空值
                        RemoteUrl.FileUrl = obj.obj;
                    }
                }

                // Without this Remove, the later Add would append a second value to the existing
                // sign header instead of replacing it.
                client.DefaultRequestHeaders.Remove("sign");

                // FileUrl is used as an unchanged prefix, so whatever the lookup returned decides
                // the scheme, host and port of the upload.
                theUri = new Uri(RemoteUrl.FileUrl + "/servlet/FileManager");

                switch (method)
                {
                    // Returns null without uploading, even though the address lookup above may
                    // already have made a request.
                    case MethodType.FileManager_MethodType.FileManager_CoachHead:
                        {
                            //暂时不支持
                            return null;
                        }

                    case MethodType.FileManager_MethodType.FileManager_AppFeedbackMedia:
                        {
                            // Feedback media is keyed by app_feedback_id taken from file.file_id,
                            // and user is never read in this branch, so it may be null.
                            dic.Add("method", 1.ToString());
                            dic.Add("app_feedback_id", file.file_id);
                            dic.Add("md5", file.file_md5);
                            dic.Add("file_ext", file.file_ext);
                            
                            string str = JsonConvert.SerializeObject(dic);
                            client.DefaultRequestHeaders.Add("sign", crypter.EncryptDES(str, Key.httpKey));
                            var pickimage = Xamarin.Forms.DependencyService.Get<IImagePickerService>();
                            // When imageBytes is null, the image is re-encoded to JPEG from
                            // file_cont.Source through the image picker service; otherwise the
                            // stored bytes are sent unchanged.
                            if (file.imageBytes == null)
                            {
                                // If no IImagePickerService is registered, pickimage is null and
                                // this line throws into the catch; .Result blocks until the JPEG
                                // stream is ready.
                                Task<System.IO.Stream> thumbnailStream = pickimage.ImageSourceUtility.ToJpegStreamAsync(file.file_cont.Source);
                                HttpResponseMessage response = client.PostAsync(theUri, new StreamContent(thumbnailStream.Result)).Result;
                                Task<string> resultStr = response.Content.ReadAsStringAsync();
                                RemoteUrl.UpdateToken(response);
                                return JsonConvert.DeserializeObject<HttpReturn>(resultStr.Result);
                            }
                            else
                            {
                                HttpResponseMessage response = client.PostAsync(theUri, new ByteArrayContent(file.imageBytes)).Result;
                                Task<string> resultStr = response.Content.ReadAsStringAsync();
                                RemoteUrl.UpdateToken(response);
                                return JsonConvert.DeserializeObject<HttpReturn>(resultStr.Result);
                            }
                        }
                    
                    // The default label sits before the UserHead case, but C# matches case labels
                    // by value, not by position, so UserHead still reaches its own branch.
                    case MethodType.FileManager_MethodType.FileManager_UserFriendsCircle:
                    case MethodType.FileManager_MethodType.FileManager_GymMedia:
                    default:
                        {
                            //暂时不支持
                            return null;
                        }

                    case MethodType.FileManager_MethodType.FileManager_UserHead:
                        {
                            // User-head uploads use method 3 and key the file by user.id, so user
                            // must be non-null here, unlike the feedback-media branch.
                            dic.Add("method", 3.ToString());
                            dic.Add("user_id", user.id);
                            dic.Add("md5", file.file_md5);
                            dic.Add("file_ext", file.file_ext);
                            
                            string str = JsonConvert.SerializeObject(dic);
                            client.DefaultRequestHeaders.Add("sign", crypter.EncryptDES(str, Key.httpKey));
                            var pickimage = Xamarin.Forms.DependencyService.Get<IImagePickerService>();
                            if (file.imageBytes == null)
                            {
                                Task<System.IO.Stream> thumbnailStream = pickimage.ImageSourceUtility.ToJpegStreamAsync(file.file_cont.Source);
                                HttpResponseMessage response = client.PostAsync(theUri, new StreamContent(thumbnailStream.Result)).Result;
                                Task<string> resultStr = response.Content.ReadAsStringAsync();
                                RemoteUrl.UpdateToken(response);
                                return JsonConvert.DeserializeObject<HttpReturn>(resultStr.Result);
                            }
                            else
                            {
                                HttpResponseMessage response = client.PostAsync(theUri, new ByteArrayContent(file.imageBytes)).Result;
                                Task<string> resultStr = response.Content.ReadAsStringAsync();
                                RemoteUrl.UpdateToken(response);
                                return JsonConvert.DeserializeObject<HttpReturn>(resultStr.Result);
                            }
                        }
                }
            }
            catch (Exception e)
            {
                // Any failure, including a null file, a failed conversion or a network error, is
                // reported as success "false" with the exception text in obj.
                HttpReturn re = new HttpReturn();
                re.success = "false";
                re.obj = e.ToString();
                return re;
            }
        }
    }
}

/*
 * Holds a user's profile as strings plus state that only lives on the device. With OptOut member
 * serialization, every public property is written to and read from JSON unless it is marked
 * JsonIgnore. That makes id through sign the JSON shape, while ukey, the two codes, registered,
 * headimg, both cards, password, imgbytes and remainMoney never enter or leave JSON. The
 * constructor gives headimg an empty Xamarin.Forms Image, so a fresh instance never has a null
 * head image.
 */
using Newtonsoft.Json;
using Xamarin.Forms;

namespace DorteFen.Model.Entity
{
    [JsonObject(MemberSerialization.OptOut)]
    public class User
    {
        public User()
        {
            headimg = new Xamarin.Forms.Image();
        }

        /// <summary>
        /// AppManager and FileManager send this value as user_id, and LogManager sends it as id
        /// along with phone, so it must be set before those calls.
        /// </summary>
        public string id {get;set;}
        public string nick_name { get; set; }
        public string phone { get; set; }
        public string sex { get; set; }
        public string birthday { get; set; }
        public string height { get; set; }
        public string weight { get; set; }
        public string address { get; set; }
        public string city { get; set; }
        public string introduction { get; set; }
        public string wechat_id { get; set; }
        public string wechat_nick_name { get; set; }
        public string qq_id { get; set; }
        public string qq_nick_name { get; set; }
        public string integral { get; set; }
        public string integral_expire_time { get; set; }
        public string head_photo_ext { get; set; }
        public string login { get; set; }
        public string sign { get; set; }

        /// <summary>
        /// 本地HttpKey
        /// </summary>
        [JsonIgnore]
        public string ukey { get; set; }

        /// <summary>
        /// Web端验证码
        /// </summary>
        [JsonIgnore]
        public string webcode { get; set; }

        /// <summary>
        /// 短信验证码
        /// </summary>
        [JsonIgnore]
        public string smscode { get; set; }

        /// <summary>
        /// 是否已注册
        /// </summary>
        [JsonIgnore]
        public bool registered { get; set; }

        /// <summary>
        /// 头像
        /// </summary>
        [JsonIgnore]
        public Image headimg { get; set; }

        /// <summary>
        /// 月会员卡
        /// </summary>
        [JsonIgnore]
        public MonthCard monthCard { get; set; }

        /// <summary>
        /// 年会员
        /// </summary>
        [JsonIgnore]
        public YearCard yearCard { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        [JsonIgnore]
        public string password { get; set; }

        /// <summary>
        /// imgbytes and headimg are separate properties; setting one does not change the other.
        /// </summary>
        [JsonIgnore]
        public byte[] imgbytes { get; set; }

        [JsonIgnore]
        public string remainMoney { get; set; }
    }
}

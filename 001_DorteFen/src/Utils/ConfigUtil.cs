/*
 * Holds payment settings as public mutable static fields, read without an instance: an MD5
 * signature type and a fixed order endpoint.
 */
namespace DorteFen.Utils
{
    public class ConfigUtil
    {
        public ConfigUtil()
        { }
        public static string APPID = "YOUR_WECHAT_APP_ID";
        public static string MCH_ID = "YOUR_MERCHANT_ID";
        public static string API_KEY = "YOUR_API_KEY";
        public static string SIGN_TYPE = "MD5";
        public static string UNIFIED_ORDER_URL = "https://api.mch.weixin.qq.com/pay/unifiedorder";
    }
}

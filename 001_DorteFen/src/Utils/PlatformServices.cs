using System.Collections.Generic;

namespace DorteFen.Utils
{
    /// <summary>
    /// DES over the request params: sign = Base64(DES-CBC-PKCS7(UTF-8 text)), key = IV = the key's bytes.
    /// </summary>
    public interface ICryptUtil
    {
        string EncryptDES(string text, string key);
        string DecryptDES(string text, string key);
    }

    /// <summary>
    /// The app's stored settings; GetString answers "" when the key is absent.
    /// </summary>
    public interface IUserPreferences
    {
        string GetString(string key);
        void SetString(string key, string value);
        void DeleteString(string key);
    }

    public interface ISQLite
    {
        SQLite.Net.SQLiteConnection GetConnection();
        SQLite.Net.Async.SQLiteAsyncConnection GetAsyncConnection();
    }

    public interface INativeHelper
    {
        void SetStatusBarColor(int r, int g, int b);
    }

    /// <summary>
    /// WeChat: Login and ConfirmPay answer an IWxConfirmPayResultType code, or 0 when WeChat took the
    /// call; its answer comes later through EventController.FireOnWxResp.
    /// </summary>
    public interface IWxHelper
    {
        int Login();
        int ConfirmPay(Dictionary<string, object> order);
        void ShareUrl(string url, string title, string description, byte[] thumb, int scene);
    }

    public enum IWxConfirmPayResultType
    {
        CONFIRMPAY_FAIL = 1,
        CONFIRMPAY_INVALID = 2,
        CONFIRMPAY_NOWINXIN = 3,
    }

    public interface IAlipayHelper
    {
        void ConfirmPay(string orderInfo);
    }
}

/*
 * Enums for the WeChat login and pay events, WeChat's payment result codes and the map page's
 * three taps.
 */
namespace DorteFen.Controller.Event
{
    public enum WX_EVENT_TYPE
    {
        WX_EVENT_LOGIN,
        PAY,
    }

    /// <summary>
    /// WeChat's errCode for a payment.
    /// </summary>
    public enum WX_PAY_RESP
    {
        SUCCESS = 0,
        FAIL = -1,
        USER_CANCEL = -2,
    }

    public enum MAP_PAGE_EVENTS
    {
        PER_PRICE_CLICK,
        MONTH_PRICE_CLICK,
        REFRESH_CLICK,
    }
}

/*
 * Defines the argument classes for app-wide events and one shared hub, EventController, through
 * which publishers and subscribers meet without holding references to each other. A component gets
 * the hub from GetInstance and subscribes to one of its eight events, and another component raises
 * that event by calling the matching Fire method. The Fire method then invokes every current
 * handler synchronously on the caller's thread, passing the same sender and arguments object to
 * each. Every argument class has get-only properties except MapPageManageEventArgs, whose
 * EventType also has a public setter. The hub is held in a static field that nothing in this file
 * clears, so subscribers stay referenced until they unsubscribe.
 */
using System;
using System.Collections.Generic;
using DorteFen.Views;
using DorteFen.Model.Entity;

namespace DorteFen.Controller.Event
{
    /// <summary>
    /// Holds the User reference given to the constructor, not a copy, so a handler that changes
    /// NewUserInfo changes the firer's object too.
    /// </summary>
    public class UserInfoUpdateEventArgs : EventArgs
    {
        public User NewUserInfo { get; }
        public UserInfoUpdateEventArgs(User userInfo)
        {
            NewUserInfo = userInfo;
        }
    }

    public class PoiSearchClickedEventArgs : EventArgs
    {
        public string SearchKey { get; }
        public PoiSearchClickedEventArgs(string searchKey)
        {
            SearchKey = searchKey;
        }
    }

    public class MapRenderEventArgs : EventArgs
    {
        public bool WillRender { get; }

        public MapRenderEventArgs(bool willRender)
        {
            WillRender = willRender;
        }
    }

    public class MarkerCheckEventArgs : EventArgs
    {
        public bool Checked { get; }
        public string Ukey { get; }
        public MarkerCheckEventArgs(bool isCheck, string ukey)
        {
            Checked = isCheck;
            Ukey = ukey;
        }
    }

    public class PoiShowEventArgs : EventArgs
    {
        public string Uid { get; }
        public PoiShowEventArgs(string uid)
        {
            Uid = uid;
        }
    }
    public class PoiSearchResultEventArgs : EventArgs
    {
        /// <summary>
        /// The list is the caller's own instance, shared by every handler, so a handler that adds
        /// or removes items changes it for later handlers and for the firer.
        /// </summary>
        public List<PoiItem> SearchResult { get; }
        public PoiSearchResultEventArgs(List<PoiItem> searchResult)
        {
            SearchResult = searchResult;
        }
    }

    public class RouteUpdateEventArgs : EventArgs
    {
        public int Distance { get; }
        public int Duration { get; }
        public RouteUpdateEventArgs(int distance, int duration)
        {
            Distance = distance;
            Duration = duration;
        }
    }

    public class MapPageManageEventArgs : EventArgs
    {
        /// <summary>
        /// EventType is settable, and all handlers receive the same args object, so a handler that
        /// reassigns it changes what handlers invoked after it see.
        /// </summary>
        public MapPageManageEventArgs(MAP_PAGE_EVENTS p0)
        {
            this.EventType = p0;
        }

        public MAP_PAGE_EVENTS EventType { get; set; }
    }

    public class WxRespEventArgs : EventArgs
    {
        public int RetCode { get; }

        public WX_EVENT_TYPE EventType { get; }

        public WxRespEventArgs(int retCode, WX_EVENT_TYPE eventType)
        {
            RetCode = retCode;
            EventType = eventType;
        }
    }

    /*
     * 单例模式：全局事件管理器
     */
    public class EventController
    {
        /// <summary>
        /// Stays null until the first GetInstance call creates the single instance, and is never
        /// reset afterwards.
        /// </summary>
        private static EventController uniqueInstance;
        /// <summary>
        /// Guards both the null check and the construction, so two threads calling GetInstance at
        /// the same moment cannot each create an instance.
        /// </summary>
        private static readonly object locker = new object();

        public event EventHandler<PoiSearchClickedEventArgs> PoiSearchClicked;
        public event EventHandler<PoiSearchResultEventArgs> PoiSearchResult;
        public event EventHandler<PoiShowEventArgs> PoiShow;
        public event EventHandler<MarkerCheckEventArgs> MarkerCheck;
        public event EventHandler<RouteUpdateEventArgs> RouteUpdate;
        public event EventHandler<MapRenderEventArgs> RenderMap;
        public event EventHandler<UserInfoUpdateEventArgs> UserInfoUpdate;

        /// <summary>
        /// 微信响应事件
        /// </summary>
        public event EventHandler<WxRespEventArgs> OnWxResp;

        /// <summary>
        /// Private, so GetInstance is the only way to obtain the hub.
        /// </summary>
        private EventController() { }

        /// <summary>
        /// Takes the lock on every call, not only the first, then returns the same object each time
        /// after the first call.
        /// </summary>
        public static EventController GetInstance()
        {
            lock (locker)
            {
                if (uniqueInstance == null)
                {
                    uniqueInstance = new EventController();
                }
            }
            return uniqueInstance;
        }

        public void FirePoiSearch(object sender, PoiSearchClickedEventArgs args)
        {
            // The null-conditional call makes firing with no subscribers a no-op; with several,
            // handlers run in subscription order, and an exception from one skips the rest and
            // reaches the caller of Fire.
            PoiSearchClicked?.Invoke(sender, args);
        }

        public void FirePoiSearchResult(object sender, PoiSearchResultEventArgs args)
        {
            PoiSearchResult?.Invoke(sender, args);
        }

        public void FirePoiShow(object sender, PoiShowEventArgs args)
        {
            PoiShow?.Invoke(sender, args);
        }

        public void FireMarkerCheck(object sender, MarkerCheckEventArgs args)
        {
            MarkerCheck?.Invoke(sender, args);
        }

        public void FireRouteUpdate(object sender, RouteUpdateEventArgs args)
        {
            RouteUpdate?.Invoke(sender, args);
        }

        public void FireRenderMap(object sender, MapRenderEventArgs args)
        {
            RenderMap?.Invoke(sender, args);
        }

        public void FireUserInfoUpdate(object sender, UserInfoUpdateEventArgs args)
        {
            UserInfoUpdate?.Invoke(sender, args);
        }

        /// <summary>
        /// Fire事件
        /// </summary>
        /// <param name="sender">发送者</param>
        /// <param name="args">参数 <see cref="WxRespEventArgs"/> </param>
        public void FireOnWxResp(object sender, WxRespEventArgs args)
        {
            OnWxResp?.Invoke(sender, args);
        }

        
    }
}

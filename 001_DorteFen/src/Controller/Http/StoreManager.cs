/*
 * Wraps HttpRequest.DoFunction for store, like and collection requests. Each method sends the
 * caller's parameter dictionary, casts the reply to HttpReturn, and returns either that same
 * object or an ErrorObj with a fixed message when success is the string "false". Only GetStore
 * also uploads an error log for the given user.
 */
using System;
using System.Collections.Generic;

using DorteFen.Model.Entity;
using static DorteFen.Controller.Http.MethodType;
using DorteFen.Controller.Http.Base;

namespace DorteFen.Controller.Http
{
    public class StoreManager
    {
        public static object GetStore(User user,Dictionary<string, string> dict, GymManager_MethodType type)
        {
            object obj = HttpRequest.DoFunction(dict);
            // The cast throws InvalidCastException if DoFunction returns anything other than an
            // HttpReturn, and nothing in this class catches it.
            HttpReturn httpReturn = (HttpReturn)obj;
            // Only the exact string "false" counts as failure; any other success value returns the
            // raw response.
            if (httpReturn.success.Equals("false"))
            {
                // 上传日志
                string error = @"OrderManager,ConfirmMonthCardUsing  " + httpReturn.obj;
                LogManager.UploadLog(user, LogLevel.Log_Level.ERROR, error);
                // The server's message in obj is put into the error text, e.g. obj "closed" gives
                // 访问店铺错误(closed)！.
                return new ErrorObj("访问店铺错误(" + httpReturn.obj + ")！");
            }

            // Success hands back the object as received, so callers must check whether they got an
            // ErrorObj or an HttpReturn.
            return obj;
        }

        public static object StoreForWine(Dictionary<string, string> dict, GymManager_MethodType type)
        {
            object obj = HttpRequest.DoFunction(dict);
            HttpReturn httpReturn = (HttpReturn)obj;
            if (httpReturn.success.Equals("false"))
            {
                return new ErrorObj("访问店铺错误");
            }

            return obj;
        }

        public static object StoreForLike(Dictionary<string, string> dict, GymManager_MethodType type)
        {
            object obj = HttpRequest.DoFunction(dict);
            HttpReturn httpReturn = (HttpReturn)obj;
            if (httpReturn.success.Equals("false"))
            {
                return new ErrorObj("访问喜欢错误");
            }

            return obj;
        }

        public static object StoreForCollection(Dictionary<string, string> dict, GymManager_MethodType type)
        {
            object obj = HttpRequest.DoFunction(dict);
            HttpReturn httpReturn = (HttpReturn)obj;
            if (httpReturn.success.Equals("false"))
            {
                return new ErrorObj("访问收藏错误");
            }

            return obj;
        }
    }
}

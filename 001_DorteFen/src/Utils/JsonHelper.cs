using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;

namespace DorteFen.Utils
{
    public class JsonHelper
    {
        /// <summary>
        ///  序列化一个对象
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public static string SerializeObject(object o)
        {
            string jsonString = JsonConvert.SerializeObject(o);
            return jsonString;
        }

        /// <summary>
        /// A null json makes StringReader throw. An empty string or the literal null yields null,
        /// and so does a result that is not a T.
        /// </summary>
        public static T DeserializeJsonToObject<T>(string json) where T : class
        {
            JsonSerializer serializer = new JsonSerializer();
            StringReader sr = new StringReader(json);
            object o = serializer.Deserialize(new JsonTextReader(sr), typeof(T));
            T t = o as T;
            return t;
        }

        /// <summary>
        /// 反序列化出一个List对象。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="json"></param>
        /// <returns></returns>
        public static List<T> DeserializeJsonToList<T>(string json) where T : class
        {
            JsonSerializerSettings settings = new JsonSerializerSettings();
            settings.NullValueHandling = NullValueHandling.Ignore;
            JsonSerializer serializer = new JsonSerializer();
            StringReader sr = new StringReader(json);
            // Uses default serializer settings. A JSON object instead of an array throws
            // JsonSerializationException.
            object o = serializer.Deserialize(new JsonTextReader(sr), typeof(List<T>));
            List<T> list = o as List<T>;
            return list;
        }

        /// <summary>
        /// 反序列化成匿名对象。
        /// 例子： 
        /// const string json = @"{   'cult':   '',   'osm': '',   'llm': '',   'gms': 'hello',   'pln': '',   'bsl': ''}";
        /// var x = new { osm = "", llm = "", gms = "", pln = "", cult = "", bsl = "" };
        /// string r = JsonHelper.DeserializeAnonymousType(json, x).gms;
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="json"></param>
        /// <param name="anonymousTypeObject"></param>
        /// <returns></returns>
        public static T DeserializeAnonymousType<T>(string json, T anonymousTypeObject)
        {
            // T is inferred from the sample object. Only its shape is used, never its values.
            return JsonConvert.DeserializeAnonymousType(json, anonymousTypeObject);
        }
    }
}

using Newtonsoft.Json;

namespace DorteFen.Model.Entity
{
    /// <summary>
    /// OptOut serializes every public property. Property names are the JSON keys exactly as
    /// written, so renaming one stops it from mapping.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class Gym
    {
        public string id { get; set; }

        /// <summary>
        /// 月卡
        /// </summary>
        public string month_price { get; set; }

        /// <summary>
        /// 单次
        /// </summary>
        public string per_price { get; set; }

        /// <summary>
        /// 年卡
        /// </summary>
        public string year_price { get; set; }

        /// <summary>
        /// 健身房名称
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 经度
        /// </summary>
        public string longtitude { get; set; }

        /// <summary>
        /// 纬度
        /// </summary>
        public string latitude { get; set; }

        /// <summary>
        /// 等级
        /// </summary>
        public string rank { get; set; }

        public string ukey { get; set; }
    }
}

using Newtonsoft.Json;

namespace DorteFen.Model.Entity
{
    /// <summary>
    /// 健身房详情
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class GymDetail
    {
        /// <summary>
        /// Property names are matched to JSON keys as written, so renaming one breaks mapping.
        /// Prices, coordinates, scope and open and close times are all strings. Callers must parse
        /// them and handle null or empty values, and nothing here checks that close_time follows
        /// open_time.
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// 年卡
        /// </summary>
        public string year_price { get; set; }

        /// <summary>
        /// 月卡
        /// </summary>
        public string month_price { get; set; }

        /// <summary>
        /// 单次
        /// </summary>
        public string per_price { get; set; }

        /// <summary>
        /// 名称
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

        /// <summary>
        /// 电话
        /// </summary>
        public string phone { get; set; }

        /// <summary>
        /// 地址
        /// </summary>
        public string address { get; set; }

        /// <summary>
        /// 面积
        /// </summary>
        public string scope { get; set; }

        /// <summary>
        /// 简介
        /// </summary>
        public string description { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        public string status { get; set; }

        /// <summary>
        /// 营业时间
        /// </summary>
        public string open_time { get; set; }

        /// <summary>
        /// 关门时间
        /// </summary>
        public string close_time { get; set; }
    }
}

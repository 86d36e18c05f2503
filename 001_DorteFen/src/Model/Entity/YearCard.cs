namespace DorteFen.Model.Entity
{
    /// <summary>
    /// 年会员
    /// </summary>
    public class YearCard
    {
        /// <summary>
        /// 卡号
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// 卡号
        /// </summary>
        public string card_num { get; set; }

        /// <summary>
        /// 用户
        /// </summary>
        public string user_id { get; set; }

        /// <summary>
        /// 等级
        /// </summary>
        public string rank { get; set; }

        /// <summary>
        /// 健身房Id
        /// </summary>
        public string gym_id { get; set; }

        /// <summary>
        /// 健身房名称
        /// </summary>
        public string gym_name { get; set; }

        /// <summary>
        /// 过期时间
        /// </summary>
        public string expire_time { get; set; }
    }
}

namespace DorteFen.Model.Entity
{
    /// <summary>
    /// 支付订单
    /// </summary>
    public class PayOrder
    {
        /// <summary>
        /// price is a string. pay_type is an enum, which Json.NET writes as its integer unless
        /// configured otherwise.
        /// </summary>
        public string price { get; set; }

        /// <summary>
        /// 用户
        /// </summary>
        public string user_id { get; set; }

        /// <summary>
        /// 健身房实体Id
        /// </summary>
        public string gym_id { get; set; }

        /// <summary>
        /// 交易流水号
        /// </summary>
        public string tran_inter_number { get; set; }

        /// <summary>
        /// 支付类型
        /// </summary>
        public Pay_type pay_type { get; set; }
    }
}

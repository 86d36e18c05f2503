namespace DorteFen.Model.Entity
{
    /// <summary>
    /// 支付类型, sent to the order servlets as its number.
    /// </summary>
    public enum Pay_type
    {
        Month_Card,
        Year_Card,
        Per_Card,
        Wallet_Recharge,
    }
}

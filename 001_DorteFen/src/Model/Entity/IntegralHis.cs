/*
 * String-only record of one integral entry: its time, description and amount.
 */
namespace DorteFen.Model.Entity
{
    public class IntegralHis
    {

        public string integral_time { get; set; }
        public string description { get; set; }

        public string integral { get; set; }
    }
}

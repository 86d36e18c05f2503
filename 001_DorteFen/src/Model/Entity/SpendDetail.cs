/*
 * String-only record of one transaction, with its gym, amount, type, time, number and name; the
 * amount stays text.
 */
namespace DorteFen.Model.Entity
{
    public class SpendDetail
    {
        public string gym_name { get; set; }

        public string money { get; set; }

        public string type { get; set; }

        public string tran_time { get; set; }

        public string tran_number { get; set; }

        public string tran_name { get; set; }
    }
}

/*
 * String-only record of one check-in, with gym details, card type and check-in time.
 */
namespace DorteFen.Model.Entity
{
    public class CheckinHis
    {
        public string gym_name { get; set; }
        public string gym_address { get; set; }
        public string card_type { get; set; }
        public string check_in_time { get; set; }
    }
}

/*
 * String-only record of a coach's free_day and free_sec_bits, keyed by id and coach_id.
 */
namespace DorteFen.Model.Entity
{
    public class CoachFreeSection
    {
        public string id { get; set; }

        public string coach_id { get; set; }

        public string free_day { get; set; }

        public string free_sec_bits { get; set; }
    }
}

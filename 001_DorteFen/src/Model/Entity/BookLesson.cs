/*
 * String-only record of one booking: its own id, user and coach ids, book_day and book_sec_bits.
 */
namespace DorteFen.Model.Entity
{
    public class BookLesson
    {
        public string id { get; set; }

        public string user_id { get; set; }

        public string coach_id { get; set; }

        public string book_day { get; set; }

        public string book_sec_bits { get; set; }
    }
}

/*
 * String-only record of a coach, with nickname, total_hours, stars and head_photo_ext kept as
 * text.
 */
namespace DorteFen.Model.Entity
{
    public class PersonalCoach
    {
        public string id { get; set; }
        public string nick_name { get; set; }
        public string total_hours { get; set; }
        public string stars { get; set; }
        public string head_photo_ext { get; set; }
    }
}

/*
 * String-only record of one pushed item, with its title, image and page paths, time and type.
 */
namespace DorteFen.Model.Entity
{
    public class PushInfo
    {
        public string id { get; set; }
        public string title { get; set; }
        public string typical_image_path { get; set; }
        public string html_path { get; set; }
        public string push_time { get; set; }
        public string type { get; set; }
    }
}

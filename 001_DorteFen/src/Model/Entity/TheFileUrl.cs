/*
 * Wraps a single url string.
 */
namespace DorteFen.Model.Entity
{
    public class TheFileUrl
    {
        public string url { get; set; }
    }
}

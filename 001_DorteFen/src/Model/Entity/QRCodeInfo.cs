/*
 * Minimal record pairing an id with a name, both as strings.
 */
namespace DorteFen.Model.Entity
{
    public class QRCodeInfo
    {
        public string id { get; set; }
        public string name { get; set; }
    }
}

/*
 * Describes one file to upload by id, md5 and extension strings, with the image held either as an
 * Image or as raw bytes. FileManager sends imageBytes when they are set and otherwise encodes
 * file_cont.Source.
 */
using Xamarin.Forms;

namespace DorteFen.Model.Entity
{
    public class FileProperty
    {
        public FileProperty()
        {
            // file_cont starts as an empty Image, so it is non-null until a caller reassigns it.
            file_cont = new Xamarin.Forms.Image();
        }

        public string file_id { get; set; }
        public string file_md5 { get; set; }
        public string file_ext { get; set; }
        public Image file_cont { get; set; }

        public byte[] imageBytes { get; set; }
    }
}

/*
 * MarkerType numbers the kinds of map marker from 0, and PoiItem holds one search result's name,
 * uid, address, city, phone, post code and float coordinates.
 */
namespace DorteFen.Views
{
    public enum MarkerType
    {
        GYM = 0,
        ROUTE,
        POI,
    }

    /// <summary>
    /// A place found by the map's POI search.
    /// </summary>
    public class PoiItem
    {
        public string Name { get; set; }
        public string Uid { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string PhoneNum { get; set; }
        public string PostCode { get; set; }
        public float Latitude { get; set; }
        public float Longtitude { get; set; }
    }
}

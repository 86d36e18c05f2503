/*
 * Holds the key that AppManager and FileManager pass to EncryptDES when they build the sign
 * header.
 */
namespace DorteFen.Controller.Http
{
    class Key
    {
        public static string httpKey = "CHANGEME";
    }
}

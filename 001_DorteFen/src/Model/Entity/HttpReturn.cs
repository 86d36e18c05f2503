/*
 * Reply envelope for the HTTP calls: success is text compared with "true", and obj holds a string
 * payload or an error text.
 */
namespace DorteFen.Model.Entity
{
    /// <summary>
    /// HttpApi整体返回对象
    /// </summary>
    public class HttpReturn
    {
        public string success {get;set;}

        public string obj {get;set;}
    }
}

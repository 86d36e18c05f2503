namespace DorteFen.Model.Entity
{
    /// <summary>
    /// A failure message that a manager answers instead of the HttpReturn.
    /// </summary>
    public class ErrorObj
    {
        public string message { get; set; }

        public ErrorObj(string message)
        {
            this.message = message;
        }
    }
}

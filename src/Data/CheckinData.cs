namespace SailPlayPlugin.App.Models
{
    /// <summary>
    /// The guest checked in to an order; kept on the order.
    /// </summary>
    public class CheckinData
    {
        public bool IsNeedSmsVerification { get; set; }
        public string UserPhone { get; set; }
        /// <summary>
        /// The guest's card number.
        /// </summary>
        public string OriginId { get; set; }
        public int TotalPoints { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
    }
}

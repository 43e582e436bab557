namespace Ralvaza.Open311.Models.Notification
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Encapsulates base request params
    /// </summary>
    [DataContract]
    public abstract class NotificationRequestBase
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets tenant id
        /// </summary>
        [DataMember]
        public string tenant { get; set; }

        /// <summary>
        /// Gets or sets api key
        /// </summary>
        [DataMember]
        public string api_key { get; set; }

        /// <summary>
        /// Gets or sets installation id
        /// </summary>
        [DataMember]
        public string installation_id { get; set; }

        #endregion
    }
}

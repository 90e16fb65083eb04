namespace Dratanor.ConnectionManager.Common.Models
{
    /// <summary>
    /// Plain data holder pairing a site name with its numeric identifier.
    /// </summary>
    public class AdSite
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        public int Id { get; set; }
    }
}

namespace Dratanor.ConnectionManager.Common.Models
{
    /// <summary>
    /// Class CategorizedValue.
    /// </summary>
    public sealed class CategorizedValue
    {
        /// <summary>
        /// Gets or sets the category.
        /// </summary>
        /// <value>The category.</value>
        public string Category { get; set; }
        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        public string Value { get; set; }
    }
}

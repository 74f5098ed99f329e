namespace QuabeTro.Models
{
    /// <summary>
    /// Holds only the name of one selectable setting.
    /// </summary>
    class CheckItem
    {
        public CheckItem()
        {
        }

        /// <summary>
        /// Name der Gewählten Einstellung
        /// </summary>
        public string Name { get; set; }
    }
}

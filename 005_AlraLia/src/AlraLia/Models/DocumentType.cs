namespace AlraLia.Models
{
    /// <summary>
    /// Define the available file types
    /// </summary>
    public enum DocumentType
    {
        /// <summary>
        /// PDF File
        /// </summary>
        PDF,

        /// <summary>
        /// Microsoft Office File Type
        /// </summary>
        MSOffice,

        /// <summary>
        /// XML file type (e-Invoice)
        /// </summary>
        XML,

        /// <summary>
        /// Other file types
        /// </summary>
        Unknow
    }
}

namespace eSign.Core.Signatures
{
    /// <summary>
    /// The alignment in specified unit
    /// </summary>
    public enum Alignment
    {
        /// <summary>
        /// The position will start at here
        /// </summary>
        Near,
        /// <summary>
        /// The position will end here
        /// </summary>
        Far
    }
}

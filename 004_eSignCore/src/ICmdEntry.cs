namespace eSign.Core
{
    /// <summary>
    /// Each command entry returns its result as the process exit code.
    /// </summary>
    internal interface ICmdEntry
    {
        /// <summary>
        /// Executes the command entry logic with CLI arguments.
        /// </summary>
        /// <returns>Process exit code</returns>
        int Run();
    }
}

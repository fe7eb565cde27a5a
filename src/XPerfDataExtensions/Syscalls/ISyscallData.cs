namespace XPerfDataExtensions.Syscalls
{
    using Microsoft.Performance.SDK.Processing;

    /// <summary>
    /// Gives the syscalls found while processing a trace.
    /// </summary>
    public interface ISyscallData
    {
        /// <summary>
        /// Gets the list of the syscalls, in exit order, once the data is complete.
        /// </summary>
        ProcessedEventData<SyscallData> Syscalls { get; }
    }
}

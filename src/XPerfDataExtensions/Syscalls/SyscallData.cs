namespace XPerfDataExtensions.Syscalls
{
    using Microsoft.Performance.SDK;

    /// <summary>
    /// A system call of one thread, paired from its enter and exit events.
    /// </summary>
    public class SyscallData
    {
        /// <summary>
        /// Gets or sets the time of the enter event.
        /// </summary>
        public Timestamp StartTime { get; set; }

        /// <summary>
        /// Gets or sets the time of the exit event.
        /// </summary>
        public Timestamp EndTime { get; set; }

        /// <summary>
        /// Gets or sets the address of the system call, from the enter event.
        /// </summary>
        public ulong SyscallAddress { get; set; }

        /// <summary>
        /// Gets or sets the result code, from the exit event.
        /// </summary>
        public uint ReturnValue { get; set; }

        /// <summary>
        /// Gets or sets the thread that made the call.
        /// </summary>
        public uint ThreadId { get; set; }
    }
}

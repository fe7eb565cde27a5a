namespace XPerfDataExtensions.Syscalls
{
    using Microsoft.Performance.Core4.Interop.PerfCore4;
    using Microsoft.Performance.Core4.Interop.PerfCore4.ManagedAddIns;
    using Microsoft.Performance.SDK.Extensibility;
    using Microsoft.Performance.SDK.Extensibility.DataCooking;
    using Microsoft.Performance.SDK.Processing;
    using System;

    /// <summary>
    /// A data cooker which extracts syscall information from a XPerf trace.
    /// </summary>
    public class SyscallDataCooker
        : BaseSyscallDataCooker, ISyscallData
    {
        /// <summary>
        /// The identifier for this data cooker. Other cookers may refer to this id
        /// when registering as:
        /// * Required Data
        /// * Source Parser Override
        /// * Custom Data Processor
        /// </summary>
        public const string CookerId = "Syscalls";

        /// <summary>
        /// Gets the path that uniquely identifies this source data cooker.
        /// </summary>
        public static DataCookerPath XPerfPath { get; } = new DataCookerPath("Microsoft.XPerf", SyscallDataCooker.CookerId);

        /// <inheritdoc/>
        protected override Guid PerfCoreClassId { get; } = new Guid("{53870A5C-74F9-4501-96C1-CB8F99F8B38D}");

        /// <summary>
        /// List of the syscalls that were found while processing the XPerf session.
        /// </summary>
        [DataOutput]
        public ProcessedEventData<SyscallData> Syscalls { get; } = new ProcessedEventData<SyscallData>();

        /// <inheritdoc/>
        protected override string PerfCoreClassDescription => "Syscall information.";

        /// <summary>
        /// Initializes a new instance of the <see cref="SyscallDataCooker"/>.
        /// </summary>
        public SyscallDataCooker()
            : base(SyscallDataCooker.XPerfPath)
        {
        }

        /// <inheritdoc/>
        protected override int OnDataCompleteCore()
        {
            // Finalizing after the last event closes the list, so no syscall completed after this
            // point can be added; enters still pending at the end never appear.
            this.Syscalls.FinalizeData();
            return ErrorHandler.OK;
        }

        /// <inheritdoc/>
        protected override void ProcessDataElement(SyscallData syscallData)
        {
            // Elements are collected in exit order; readers should only use the list after
            // OnDataCompleteCore has finalized it.
            this.Syscalls.AddEvent(syscallData);
        }
    }
}

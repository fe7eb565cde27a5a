namespace XPerfDataExtensions.Syscalls
{
    using Microsoft.Performance.Core4.Interop.PerfCore4.ManagedAddIns;
    using Microsoft.Performance.SDK.Extensibility;
    using Microsoft.Performance.SDK.Extensibility.DataCooking;
    using Microsoft.Performance.SDK.Processing;
    using System;

    /// <summary>
    /// Streaming data cooker that extracts syscall information from a XPerf trace.
    /// </summary>
    public class StreamingSyscallDataCooker
        : BaseSyscallDataCooker
    {
        /// <summary>
        /// The identifier for this data cooker. Other cookers may refer to this id
        /// when registering as:
        /// * Required Data
        /// * Source Parser Override
        /// * Custom Data Processor
        /// </summary>
        public const string CookerId = "StreamingSyscalls";

        /// <summary>
        /// Gets the path that uniquely identifies this source data cooker.
        /// </summary>
        public static DataCookerPath XPerfPath { get; } = new DataCookerPath("Microsoft.XPerf", StreamingSyscallDataCooker.CookerId);

        /// <inheritdoc/>
        protected override Guid PerfCoreClassId { get; } = new Guid("{85AA9DCC-D2E5-4EEB-9A50-E867A25AE512}");

        /// <summary>
        /// List of the syscalls that were found while processing the XPerf session.
        /// </summary>
        [DataOutput]
        public StreamingData<SyscallData> SyscallStream { get; } = new StreamingData<SyscallData>();

        /// <inheritdoc/>
        protected override EventSinkType SinkType => EventSinkType.Streaming;

        /// <inheritdoc/>
        protected override string PerfCoreClassDescription => "Streaming syscall information.";

        /// <inheritdoc/>
        public override SourceDataCooking.DataProductionStrategy DataProductionStrategy => SourceDataCooking.DataProductionStrategy.ProducesChunkedData;

        /// <summary>
        /// Initializes a new instance of the <see cref="StreamingSyscallDataCooker"/>.
        /// </summary>
        public StreamingSyscallDataCooker()
            : base(StreamingSyscallDataCooker.XPerfPath)
        {
        }

        /// <inheritdoc/>
        protected override void ProcessDataElement(SyscallData syscallData)
        {
            // Each completed call is pushed to the stream as soon as its exit is seen, so elements
            // arrive in exit order, not start order.
            this.SyscallStream.AddElement(syscallData);
        }
    }
}

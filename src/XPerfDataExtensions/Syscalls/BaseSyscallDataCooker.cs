namespace XPerfDataExtensions.Syscalls
{
    using Microsoft.Performance.Core4.Interop.PerfCore4;
    using Microsoft.Performance.Core4.Interop.PerfCore4.ManagedAddIns;
    using Microsoft.Performance.SDK;
    using Microsoft.Performance.SDK.Extensibility;
    using System;
    using System.Collections.Generic;
    using XPerfCore.Extensibility;

    /// <summary>
    /// A source data cooker that consumes system call (syscall) information.
    /// </summary>
    /// <remarks>
    /// This data cooker has strict ordering requirements. It must run after the
    /// SyscallPebCookerPdb cooker is executed, otherwise it may produce an incorrect
    /// result.
    /// </remarks>
    public abstract class BaseSyscallDataCooker
        : PerfCoreSourceDataCooker
    {
        private static readonly Guid PerfInfoGuid = new Guid("ce1dbfb4-137e-4da6-87b0-3f59aa102cbc");
        private const byte PerfInfoEnterId = 51; // 0x33
        private const byte PerfInfoExitId = 52; // 0x34

        /// <summary>
        /// Pending enters keyed by thread id; each thread holds at most one call in progress.
        /// </summary>
        private readonly Dictionary<uint, SyscallStart> syscallsInProgress;
        private readonly HashSet<Guid> requiredProviders;
        private CurrentThreadContext currentThreadContext;

        /// <inheritdoc/>
        public override string Description => "Syscall information.";

        /// <inheritdoc/>
        public override ReadOnlyHashSet<Guid> DataKeys { get; }

        /// <inheritdoc/>
        protected override IReadOnlyCollection<Guid> RequiredPerfCoreServices { get; } = new Guid[0];

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseSyscallDataCooker"/> class.
        /// </summary>
        protected BaseSyscallDataCooker(DataCookerPath cookerPath)
            : base(cookerPath.DataCookerId)
        {
            this.requiredProviders = new HashSet<Guid>
            {
                BaseSyscallDataCooker.PerfInfoGuid
            };

            // The data keys are the same single provider set, so this cooker only receives events
            // from that provider.
            this.DataKeys = new ReadOnlyHashSet<Guid>(this.requiredProviders);
            this.syscallsInProgress = new Dictionary<uint, SyscallStart>();
        }

        /// <inheritdoc/>
        protected override int OnSessionConnect(ISession session)
        {
            // The thread context must exist before any event is dispatched, since GetThreadId
            // reads it for events without a thread id.
            this.currentThreadContext = new CurrentThreadContext(session);
            return this.OnSessionConnectCore(session);
        }

        /// <summary>
        /// Handler for a perf core session connection for derivations of this
        /// cooker.
        /// </summary>
        protected virtual int OnSessionConnectCore(ISession session) => ErrorHandler.OK;

        /// <inheritdoc/>
        protected override int OnSessionReady() => this.OnSessionReadyCore();

        /// <summary>
        /// Notification that the session has been indexed and is ready
        /// for event dispatch to all the sinks.  The perf core handles the event
        /// callback for the session ready event without forwarding it to the sinks
        /// </summary>
        protected virtual int OnSessionReadyCore() => ErrorHandler.OK;

        /// <inheritdoc/>
        protected override int OnEvent(ref Guid providerId, IntPtr cursor, ref EventRecord eventRecord)
        {
            // Check for events of interest
            ushort eventSize = eventRecord.UserDataLength;
            IntPtr pEvent = eventRecord.UserData;

            byte opCode = eventRecord.EventHeader.EventDescriptor.Opcode;
            switch (opCode)
            {
                case BaseSyscallDataCooker.PerfInfoEnterId:
                    uint enterThreadId = this.GetThreadId(ref eventRecord);

                    // Don't worry about if it's already in the dictionary.  Just replace it.
                    // Parsing happens before the pending start is replaced, so a malformed enter
                    // leaves any earlier pending start for this thread in place.
                    int hr = this.ParseEnterEvent(cursor, eventSize, pEvent, out ulong syscallAddress);

                    if (ErrorHandler.Failed(hr))
                    {
                        return hr;
                    }

                    // adding syscall start data
                    this.syscallsInProgress[enterThreadId] = new SyscallStart
                    {
                        StartTime = CursorHelpers.GetCurrentTimeStamp(cursor),
                        SyscallAddress = syscallAddress,
                    };
                    break;

                case BaseSyscallDataCooker.PerfInfoExitId:
                    // A malformed exit returns before the lookup, so the pending start stays and
                    // may be paired with a later exit on the same thread.
                    hr = this.ParseExitEvent(cursor, eventSize, pEvent, out uint resultCode);

                    if (ErrorHandler.Failed(hr))
                    {
                        return hr;
                    }

                    uint exitThreadId = this.GetThreadId(ref eventRecord);

                    // An exit with no pending enter on its thread, such as one whose enter
                    // preceded the trace, produces no record and is silently dropped.
                    if (this.syscallsInProgress.TryGetValue(exitThreadId, out SyscallStart syscallStart))
                    {
                        this.ProcessDataElement(new SyscallData
                        {
                            StartTime = syscallStart.StartTime,
                            EndTime = CursorHelpers.GetCurrentTimeStamp(cursor),
                            SyscallAddress = syscallStart.SyscallAddress,
                            ReturnValue = resultCode,
                            ThreadId = exitThreadId,
                        });

                        // Removing the entry keeps each enter paired with at most one exit; a
                        // later exit on the thread finds nothing and is ignored.
                        this.syscallsInProgress.Remove(exitThreadId);
                    }
                    break;

                default:
                    // Any opcode other than enter or exit is reported as unhandled rather than as
                    // an error.
                    return XperfErrors.XPERF_EVSINK_S_UNHANDLED_EVENT;
            }

            return ErrorHandler.OK;
        }

        /// <inheritdoc/>
        protected override int OnDataComplete() => this.OnDataCompleteCore();

        /// <summary>
        /// Notification that all events have been consumed.
        /// </summary>
        protected virtual int OnDataCompleteCore() => ErrorHandler.OK;

        /// <summary>
        /// Handler for processing a data element from the cooker. Derivations of this instance
        /// should track this instance and use it to store and process the data element in
        /// a meaningful way.
        /// </summary>
        /// <param name="syscallData">
        /// The syscall data.
        /// </param>
        protected abstract void ProcessDataElement(SyscallData syscallData);

        private unsafe int ParseEnterEvent(IntPtr cursor, uint bufferSize, IntPtr buffer, out ulong address)
        {
            address = 0;

            uint pointerSize = CursorHelpers.GetCurrentPointerSize(cursor);

            switch (pointerSize)
            {
                // Only 4- and 8-byte pointer sizes are accepted; any other size throws instead of
                // returning an error code, which stops the event dispatch.
                case 4:
                case 8:
                    // manifest says in man32 it's 4 bytes, in 64 it's
                    // pointer-sized. this will need special handling if
                    // we're reading a 32-bit trace on a 64-bit machine,
                    // but i'm doubtful those will exist for the time
                    // being.
                    if (bufferSize < pointerSize)
                    {
                        return XperfErrors.XPERF_EVSINK_S_INVALID_DATA;
                    }

                    switch(pointerSize)
                    {
                        case 4:
                            address = *((uint*)buffer);
                            break;
                        case 8:
                            address = *((ulong*)buffer);
                            break;
                        default:
                            break;
                    }

                    // SyscallEnterTask
                    break;

                default:
                    throw new InvalidOperationException($"Unexpected pointer size: {pointerSize}.");
            }

            return ErrorHandler.OK;
        }

        /// <summary>
        /// Parses a return (exit) event and gets the result code.
        /// </summary>
        /// <param name="cursor">
        ///     The cursor to process.
        /// </param>
        /// <param name="bufferSize">
        ///     The size of <paramref name="buffer"/>.
        /// </param>
        /// <param name="buffer">
        ///     The buffer holding all data of interest.
        /// </param>
        /// <param name="resultCode">
        ///     Will receive the result code.
        /// </param>
        /// <returns>
        ///     <see cref="ErrorHandler.OK"/> on success;
        ///     <see cref="XperfErrors.XPERF_EVSINK_S_INVALID_DATA"/> if there
        ///     was an issue parsing the event.
        /// </returns>
        /// <remarks>
        /// This follows the V8 version of the manifest, which is used when event tracing with arm64 target platform.
        /// </remarks>
        private unsafe int ParseExitEvent(
            IntPtr cursor,
            uint bufferSize,
            IntPtr buffer,
            out uint resultCode)
        {
            resultCode = 0;

            // The result code is the first four bytes of the payload; anything shorter is reported
            // as invalid data and no record is produced.
            if (bufferSize < sizeof(uint))
            {
                return XperfErrors.XPERF_EVSINK_S_INVALID_DATA;
            }

            // Read as unsigned, so a negative status keeps its bit pattern, e.g. 0xC0000005 stays
            // 3221225477.
            resultCode = *((uint*)buffer);
            //SyscallExitTask - head
            return ErrorHandler.OK;
        }

        private uint GetThreadId(ref EventRecord eventRecord)
        {
            // A thread id of uint.MaxValue marks an event that carries no thread, so the thread
            // currently running on the event's CPU is used instead.
            if (eventRecord.EventHeader.ThreadId != uint.MaxValue)
            {
                return eventRecord.EventHeader.ThreadId;
            }

            // This relies on the CPU-to-thread context created at session connect, so events must
            // not arrive before OnSessionConnect.
            uint cpuValue = this.currentThreadContext.GetCpuValue(ref eventRecord);
            return this.currentThreadContext[cpuValue];
        }

        // This is an opinionated struct that contains data from a syscall start and
        // may be persisted if we find a hookable end.
        private class SyscallStart
        {
            public Timestamp StartTime;
            public ulong SyscallAddress;
        }
    }
}

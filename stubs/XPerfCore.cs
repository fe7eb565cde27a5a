// Stand-in for the trace engine's types CurrentThreadContext and PerfCoreSourceDataCooker.
namespace XPerfCore.Extensibility
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Performance.Core4.Interop.PerfCore4;
    using Microsoft.Performance.Core4.Interop.PerfCore4.ManagedAddIns;
    using Microsoft.Performance.SDK;
    using Microsoft.Performance.SDK.Extensibility.DataCooking;

    /// <summary>
    /// Tells which thread runs on each CPU of a session.
    /// </summary>
    public class CurrentThreadContext
    {
        private readonly ISession session;

        public CurrentThreadContext(ISession session)
        {
            this.session = session;
        }

        public uint this[uint cpu] => this.session.GetRunningThread(cpu);

        public uint GetCpuValue(ref EventRecord eventRecord) => eventRecord.Cpu;
    }

    /// <summary>
    /// A cooker that the engine connects to a session and hands the events of its
    /// <see cref="DataKeys"/> providers.
    /// </summary>
    public abstract class PerfCoreSourceDataCooker
    {
        /// <remarks>
        /// The stand-in engine routes events by <see cref="DataKeys"/> alone, so the id is not kept.
        /// </remarks>
        protected PerfCoreSourceDataCooker(string cookerId)
        {
        }

        public abstract string Description { get; }

        public abstract ReadOnlyHashSet<Guid> DataKeys { get; }

        public virtual SourceDataCooking.DataProductionStrategy DataProductionStrategy => SourceDataCooking.DataProductionStrategy.Default;

        protected abstract IReadOnlyCollection<Guid> RequiredPerfCoreServices { get; }

        protected abstract Guid PerfCoreClassId { get; }

        protected abstract string PerfCoreClassDescription { get; }

        protected virtual EventSinkType SinkType => EventSinkType.Default;

        protected internal abstract int OnSessionConnect(ISession session);

        protected internal abstract int OnSessionReady();

        protected internal abstract int OnEvent(ref Guid providerId, IntPtr cursor, ref EventRecord eventRecord);

        protected internal abstract int OnDataComplete();
    }
}

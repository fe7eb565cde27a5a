// Stand-in for the trace engine's interop types EventRecord, ISession, ErrorHandler, XperfErrors,
// EventSinkType and CursorHelpers.
namespace Microsoft.Performance.Core4.Interop.PerfCore4
{
    using System;

    /// <summary>
    /// An event as the engine hands it to a cooker.
    /// </summary>
    public struct EventRecord
    {
        public EventHeader EventHeader;
        public ushort UserDataLength;
        public IntPtr UserData;

        /// <summary>
        /// The CPU the event was logged on.
        /// </summary>
        public uint Cpu;
    }

    public struct EventHeader
    {
        public uint ThreadId;
        public EventDescriptor EventDescriptor;
    }

    public struct EventDescriptor
    {
        public byte Opcode;
    }

    /// <summary>
    /// The trace session a cooker connects to.
    /// </summary>
    public interface ISession
    {
        /// <summary>
        /// Gets the thread running on <paramref name="cpu"/> at the current event, or
        /// <see cref="uint.MaxValue"/> when none is known.
        /// </summary>
        uint GetRunningThread(uint cpu);
    }

    public static class ErrorHandler
    {
        public const int OK = 0;

        public static bool Failed(int hr) => hr != ErrorHandler.OK;
    }
}

namespace Microsoft.Performance.Core4.Interop.PerfCore4.ManagedAddIns
{
    using System;
    using Microsoft.Performance.SDK;

    public static class XperfErrors
    {
        public const int XPERF_EVSINK_S_INVALID_DATA = 1;
        public const int XPERF_EVSINK_S_UNHANDLED_EVENT = 2;
    }

    public enum EventSinkType
    {
        Default,
        Streaming,
    }

    /// <summary>
    /// Reads the engine's cursor, which points at a <see cref="Cursor"/>.
    /// </summary>
    public static class CursorHelpers
    {
        public static unsafe Timestamp GetCurrentTimeStamp(IntPtr cursor) => new Timestamp(((Cursor*)cursor)->Time);

        public static unsafe uint GetCurrentPointerSize(IntPtr cursor) => ((Cursor*)cursor)->PointerSize;
    }

    /// <summary>
    /// The current event's time in nanoseconds and the trace's pointer size.
    /// </summary>
    internal struct Cursor
    {
        public long Time;
        public uint PointerSize;
    }
}

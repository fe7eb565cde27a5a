// Stand-in for the trace engine: runs cookers over a plain-text trace (see README).
namespace XPerfCore.Extensibility
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Microsoft.Performance.Core4.Interop.PerfCore4;
    using Microsoft.Performance.Core4.Interop.PerfCore4.ManagedAddIns;

    /// <summary>
    /// The session of one run: the lines of the trace, handed to the cookers in file order.
    /// </summary>
    public sealed class TraceProcessor
        : ISession
    {
        private readonly Dictionary<uint, uint> runningThreads = new Dictionary<uint, uint>();

        private TraceProcessor()
        {
        }

        /// <summary>
        /// Connects the cookers, hands each event to those whose <see cref="PerfCoreSourceDataCooker.DataKeys"/>
        /// hold its provider, then completes their data. An exception from a cooker ends the run.
        /// </summary>
        public static unsafe void Run(TextReader trace, params PerfCoreSourceDataCooker[] cookers)
        {
            var session = new TraceProcessor();
            foreach (PerfCoreSourceDataCooker cooker in cookers)
            {
                cooker.OnSessionConnect(session);
                cooker.OnSessionReady();
            }

            uint pointerSize = 8;
            string line;
            while ((line = trace.ReadLine()) != null)
            {
                string[] fields = line.Split('#')[0].Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length == 0)
                {
                    continue;
                }

                switch (fields[0])
                {
                    case "pointersize":
                        pointerSize = uint.Parse(fields[1]);
                        break;

                    case "cswitch":
                        session.runningThreads[uint.Parse(fields[2])] = uint.Parse(fields[3]);
                        break;

                    case "event":
                        var cursor = new Cursor { Time = long.Parse(fields[1]), PointerSize = pointerSize };
                        Guid providerId = Guid.Parse(fields[4]);
                        byte[] payload = fields[6] == "-" ? Array.Empty<byte>() : Convert.FromHexString(fields[6]);
                        fixed (byte* userData = payload)
                        {
                            var eventRecord = new EventRecord
                            {
                                EventHeader = new EventHeader
                                {
                                    ThreadId = fields[3] == "-" ? uint.MaxValue : uint.Parse(fields[3]),
                                    EventDescriptor = new EventDescriptor { Opcode = byte.Parse(fields[5]) },
                                },
                                UserData = (IntPtr)userData,
                                UserDataLength = (ushort)payload.Length,
                                Cpu = uint.Parse(fields[2]),
                            };

                            foreach (PerfCoreSourceDataCooker cooker in cookers)
                            {
                                if (cooker.DataKeys.Contains(providerId))
                                {
                                    cooker.OnEvent(ref providerId, (IntPtr)(&cursor), ref eventRecord);
                                }
                            }
                        }

                        break;

                    default:
                        throw new FormatException($"Unknown trace line: {line}");
                }
            }

            foreach (PerfCoreSourceDataCooker cooker in cookers)
            {
                cooker.OnDataComplete();
            }
        }

        /// <inheritdoc/>
        public uint GetRunningThread(uint cpu) => this.runningThreads.TryGetValue(cpu, out uint thread) ? thread : uint.MaxValue;
    }
}

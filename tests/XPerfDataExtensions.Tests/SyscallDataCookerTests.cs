/*
 * Tests the syscall cookers end to end: each test writes a small plain-text trace, runs it through
 * TraceProcessor.Run and compares each SyscallData, formatted by Describe, with expected strings.
 * In these traces opcode 51 enters a syscall and 52 exits it. An enter payload holds the address
 * as little-endian bytes of the pointer size, and an exit payload holds a four-byte little-endian
 * result.
 */
namespace XPerfDataExtensions.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using XPerfCore.Extensibility;
    using XPerfDataExtensions.Syscalls;
    using Xunit;

    /// <summary>
    /// Runs the cookers through the engine stand-in over traces written here.
    /// </summary>
    public class SyscallDataCookerTests
    {
        /// <summary>
        /// Provider id written into field four of each event line; TraceProcessor hands an event
        /// only to cookers whose DataKeys hold its provider.
        /// </summary>
        private const string Syscall = "ce1dbfb4-137e-4da6-87b0-3f59aa102cbc";

        [Fact]
        public void SyscallsListsEachThreadsPairsInExitOrderWithoutPendingEnters()
        {
            // Event fields are time, CPU, thread, provider, opcode and hex payload. Thread 2 exits
            // first, so its call is listed first, and the enter of thread 1 at 300 never exits, so
            // it is left out.
            string[] syscalls = Run($@"
                event 100 0 1 {Syscall} 51 1000000000000000
                event 110 1 2 {Syscall} 51 2000000000000000
                event 150 1 2 {Syscall} 52 02000000
                event 200 0 1 {Syscall} 52 01000000
                event 300 0 1 {Syscall} 51 3000000000000000");

            Assert.Equal(
                new[]
                {
                    "thread 2 address 0x20 start 110 end 150 result 0x2",
                    "thread 1 address 0x10 start 100 end 200 result 0x1",
                },
                syscalls);
        }

        [Fact]
        public void SyscallStreamGetsEachRecordAtItsExitBeforeABadPointerSizeEndsTheRun()
        {
            var cooker = new StreamingSyscallDataCooker();
            var streamed = new List<string>();
            cooker.SyscallStream.ElementAdded += syscall => streamed.Add(Describe(syscall));

            // Pointer size 2 makes the cooker throw on the next event, which ends Run before
            // OnDataComplete, so the call that exited at 200 must already have been streamed.
            Assert.Throws<InvalidOperationException>(() => TraceProcessor.Run(
                new StringReader($@"
                    event 100 0 1 {Syscall} 51 1000000000000000
                    event 200 0 1 {Syscall} 52 01000000
                    pointersize 2
                    event 300 0 1 {Syscall} 51 1000"),
                cooker));
            Assert.Equal(new[] { "thread 1 address 0x10 start 100 end 200 result 0x1" }, streamed);
        }

        [Fact]
        public void EventWithoutThreadTakesTheThreadLastSwitchedToItsCpu()
        {
            // Both switches are on CPU 1, and the second replaces thread 5 with 7; the enter with
            // thread - reaches the cooker as uint.MaxValue, and pairing it with thread 7's exit
            // shows the cooker took CPU 1's running thread.
            string[] syscalls = Run($@"
                cswitch 0 1 5
                cswitch 50 1 7
                event 100 1 - {Syscall} 51 1000000000000000
                event 200 1 7 {Syscall} 52 01000000");

            Assert.Equal(new[] { "thread 7 address 0x10 start 100 end 200 result 0x1" }, syscalls);
        }

        [Fact]
        public void SecondEnterReplacesThePendingOneAndUnpairedExitsGiveNothing()
        {
            // The exit at 50 has no enter, the enter at 120 replaces the one at 100, and the exit
            // at 250 has nothing pending, so only 120 to 200 is listed.
            string[] syscalls = Run($@"
                event 50 0 1 {Syscall} 52 01000000
                event 100 0 1 {Syscall} 51 1000000000000000
                event 120 0 1 {Syscall} 51 2000000000000000
                event 200 0 1 {Syscall} 52 02000000
                event 250 0 1 {Syscall} 52 03000000");

            Assert.Equal(new[] { "thread 1 address 0x20 start 120 end 200 result 0x2" }, syscalls);
        }

        [Fact]
        public void ShortPayloadsChangeNothing()
        {
            // Under the default pointer size 8, the four-byte enter and three-byte exit are
            // dropped, so the enter at 100 stays pending until 200.
            string[] syscalls = Run($@"
                event 100 0 1 {Syscall} 51 1000000000000000
                event 120 0 1 {Syscall} 51 20000000
                event 150 0 1 {Syscall} 52 030000
                event 200 0 1 {Syscall} 52 02000000");

            Assert.Equal(new[] { "thread 1 address 0x10 start 100 end 200 result 0x2" }, syscalls);
        }

        [Theory]
        [InlineData(4, "efbeadde", "deadbeef")]
        [InlineData(8, "0100000000000080", "8000000000000001")]
        public void AddressAndResultKeepTheirBitPatterns(int pointerSize, string payload, string address)
        {
            // Each address and the result have their top bit set, so the expected hex shows they
            // are read unsigned, without sign extension.
            string[] syscalls = Run($@"
                pointersize {pointerSize}
                event 100 0 1 {Syscall} 51 {payload}
                event 200 0 1 {Syscall} 52 050000c0");

            Assert.Equal(new[] { $"thread 1 address 0x{address} start 100 end 200 result 0xc0000005" }, syscalls);
        }

        [Fact]
        public void OtherOpcodesAndProvidersGiveNothing()
        {
            // Neither the other provider's enter nor opcode 53 leaves a pending enter, so the exit
            // at 200 gives nothing.
            string[] syscalls = Run($@"
                event 100 0 1 9e814aad-3204-11d2-9a82-006008a86939 51 1000000000000000
                event 120 0 1 {Syscall} 53 1000000000000000
                event 200 0 1 {Syscall} 52 01000000");

            Assert.Empty(syscalls);
        }

        private static string[] Run(string trace)
        {
            // Syscalls is read only after Run completes the data, because the stub list throws
            // when read before it is finalized.
            var cooker = new SyscallDataCooker();
            TraceProcessor.Run(new StringReader(trace), cooker);
            ISyscallData syscallData = cooker;
            return syscallData.Syscalls.Select(Describe).ToArray();
        }

        private static string Describe(SyscallData syscall) =>
            $"thread {syscall.ThreadId} address 0x{syscall.SyscallAddress:x} start {syscall.StartTime.ToNanoseconds} end {syscall.EndTime.ToNanoseconds} result 0x{syscall.ReturnValue:x}";
    }
}

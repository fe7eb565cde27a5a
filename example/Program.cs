// Runs both syscall cookers over a plain-text trace through the engine stand-in:
// dotnet run --project example -- <trace file>
using System;
using System.IO;
using XPerfCore.Extensibility;
using XPerfDataExtensions.Syscalls;

var streamingCooker = new StreamingSyscallDataCooker();
var cooker = new SyscallDataCooker();
streamingCooker.SyscallStream.ElementAdded += syscall => Print(StreamingSyscallDataCooker.CookerId, syscall);

using (TextReader trace = File.OpenText(args[0]))
{
    TraceProcessor.Run(trace, streamingCooker, cooker);
}

ISyscallData syscallData = cooker;
foreach (SyscallData syscall in syscallData.Syscalls)
{
    Print(SyscallDataCooker.CookerId, syscall);
}

static void Print(string cookerId, SyscallData syscall) =>
    Console.WriteLine($"{cookerId} thread {syscall.ThreadId} address 0x{syscall.SyscallAddress:x} start {syscall.StartTime.ToNanoseconds} end {syscall.EndTime.ToNanoseconds} result 0x{syscall.ReturnValue:x}");

// Stands in for the Xbox 360 .NET Compact Framework's Thread.SetProcessorAffinity.
using System.Threading;

namespace System.Threading
{
    public static class ProcessorAffinityExtensions
    {
        extension(Thread thread)
        {
            /// <summary>Picks an Xbox hardware thread; a desktop OS schedules threads itself, so this does nothing.</summary>
            public void SetProcessorAffinity(params int[] hardwareThreads)
            {
            }
        }
    }
}

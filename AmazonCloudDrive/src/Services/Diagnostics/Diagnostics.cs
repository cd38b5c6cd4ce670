/*
 * Exposes processor and memory readings through IDiagnostics; every instance returns the same
 * static Processor and Memory objects, shared by all instances.
 */
using NullGuard;
using System;

namespace Amazon.CloudDrive.Services.Diagnostics
{
    public sealed class Diagnostics : IDiagnostics
    {
        private static readonly IProcessor _processor = new Processor();
        private static readonly IMemory _memory = new Memory();
        public IProcessor Processor => _processor;
        public IMemory Memory => _memory;

        public Diagnostics()
        {
        }
    }
}

// Part of the Rebex stand-in: reports progress on the transferring thread (no synchronization
// context hop).
using System;

namespace Rebex.Net
{
    internal sealed class ActionProgress<T> : IProgress<T>
    {
        private readonly Action<T> report;

        public ActionProgress(Action<T> report)
        {
            this.report = report;
        }

        public void Report(T value)
        {
            report(value);
        }
    }
}

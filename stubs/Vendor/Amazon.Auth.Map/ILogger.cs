// Stand-in for the maker's sign-in library Amazon.Auth.Map (not to be had): the log and metric sink the sign-in library writes to.
using System;

namespace Amazon.Auth.Map
{
    public interface ILogger
    {
        void WriteLog(string log, Exception ex = null);

        void WritePmetMetric(string counterName, long counterValue);
    }
}

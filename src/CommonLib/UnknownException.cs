using System;
using System.Diagnostics;

namespace CommonLib
{
    // Wraps an exception that no other handler took and reports it to the trace listeners.
    public class UnknownException : Exception
    {
        public UnknownException(Exception exception)
            : base(exception.Message, exception)
        {
            Trace.TraceError(exception.ToString());
        }
    }
}

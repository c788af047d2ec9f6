/*
 * Delegate type that turns one LogEntry into a display string.
 */
using System;
using BelveTor.Model.MemoryCore;

namespace BelveTor.Model.SystemDebugLog
{
    public delegate String LogEventDataFormatter(LogEntry entry);
}

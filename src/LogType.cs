/*
 * Kinds of log entry; Logger writes a kind's name into each entry.
 */
using System;

namespace Enterprise
{
    public enum LogType
    {
        Info,
        Important,
        Warning,
        Error,
        Exception,
        Critical,
        Start,
        End,
        Debug,
        Todo,
        Trace
    }
}

/*
 * Root exception of the hierarchy, so catching it covers every exception type shown here, general
 * or project-command.
 */
using System;

namespace BrivoVia.Infrastructure.Exceptions
{
    public class BrivoViaException : Exception
    {
        public BrivoViaException(string message) : base(message) { }
        public BrivoViaException(string message, Exception inner) : base(message, inner) { }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;

namespace BrivoVia.Infrastructure.Extensions
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// The messages of the exception and of all its inner exceptions (every branch of an
        /// AggregateException), one per line, each inner level indented once more by indent.
        /// </summary>
        public static string GetMessages(this Exception exception, string indent = "    ")
        {
            var lines = new List<string>();
            AddMessages(exception, string.Empty, indent, lines);
            return string.Join(Environment.NewLine, lines);
        }

        private static void AddMessages(Exception exception, string prefix, string indent, List<string> lines)
        {
            if (exception == null)
            {
                return;
            }

            lines.Add(prefix + exception.Message);

            var innerExceptions = exception is AggregateException aggregate
                ? aggregate.InnerExceptions.AsEnumerable()
                : new[] { exception.InnerException };
            foreach (var inner in innerExceptions)
            {
                AddMessages(inner, prefix + indent, indent, lines);
            }
        }
    }
}

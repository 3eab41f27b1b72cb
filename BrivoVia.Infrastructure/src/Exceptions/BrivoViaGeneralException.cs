/*
 * Exception types for general failures, each adding no state: every constructor only forwards a
 * message, and optionally an inner exception, to its base. The types differ just by class, so a
 * handler chooses what to react to by catching a specific type or the shared
 * BrivoViaGeneralException base. CopyException adds one more level, sitting between the general
 * base and AppCopyException.
 */
using System;


namespace BrivoVia.Infrastructure.Exceptions
{
    /// <summary>
    /// Covers path, file, folder and copy errors. Project command errors derive from
    /// BrivoViaException directly, so catching this type does not catch them.
    /// </summary>
    public class BrivoViaGeneralException : BrivoViaException
    {
        public BrivoViaGeneralException(string message) : base(message) { }
        /// <summary>
        /// The inner-exception overload keeps the lower-level failure as InnerException, so its
        /// type and stack trace are still available after rewrapping.
        /// </summary>
        public BrivoViaGeneralException(string message, Exception inner) : base(message, inner) { }
    }

    public class InvalidPathException : BrivoViaGeneralException
    {
        public InvalidPathException(string message) : base(message) { }
        public InvalidPathException(string message, Exception inner) : base(message, inner) { }
    }

    public class CopyException : BrivoViaGeneralException {
        public CopyException(string message) : base(message) { }
        public CopyException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// Because this derives from CopyException, the compiler rejects a catch for AppCopyException
    /// placed after a catch for CopyException, so the narrower catch must come first.
    /// </summary>
    public class AppCopyException : CopyException {
        public AppCopyException(string message) : base(message) { }
        public AppCopyException(string message, Exception inner) : base(message, inner) { }
    }

    public class FileCreateException : BrivoViaGeneralException
    {
        public FileCreateException(string message) : base(message) { }
        public FileCreateException(string message, Exception inner) : base(message, inner) { }
    }

    public class DirectoryCreateException : BrivoViaGeneralException
    {
        public DirectoryCreateException(string message) : base(message) { }
        public DirectoryCreateException(string message, Exception inner) : base(message, inner) { }
    }

	public class DirectoryDeleteException : BrivoViaGeneralException
	{
		public DirectoryDeleteException(string message) : base(message) { }
		public DirectoryDeleteException(string message, Exception inner) : base(message, inner) { }
	}

	public class SourceNotFoundException : BrivoViaGeneralException
	{
		public SourceNotFoundException(string message) : base(message) { }
		public SourceNotFoundException(string message, Exception inner) : base(message, inner) { }
	}
}

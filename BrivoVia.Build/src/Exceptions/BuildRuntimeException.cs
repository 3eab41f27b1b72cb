/*
 * Defines a small exception hierarchy where each class only forwards a message, and optionally an
 * inner exception, to its base constructor. Three classes derive directly from BuildException, and
 * one derives from another of them.
 */
namespace BrivoVia.Build.Exceptions {
    using Infrastructure.Exceptions;
    using System;

    public class BuildRuntimeException : BuildException {
        public BuildRuntimeException(string message) : base(message) {
        }

        public BuildRuntimeException(string message, Exception inner) : base(message, inner) {
        }
    }

    public class BuildBootDirectoryException : BuildException {
        public BuildBootDirectoryException(string message) : base(message) {
        }

        public BuildBootDirectoryException(string message, Exception inner) : base(message, inner) {
        }
    }

    /// <summary>
    /// Because this derives from BuildBootDirectoryException, a catch for that type also catches
    /// this one. A separate catch for this type must come first.
    /// </summary>
    public class BuildBootDirectoryContentException : BuildBootDirectoryException {
        public BuildBootDirectoryContentException(string message) : base(message) {
        }

        public BuildBootDirectoryContentException(string message, Exception inner) : base(message, inner) {
        }
    }

    public class BuildExtensionException : BuildException {
        public BuildExtensionException(string message) : base(message) {
        }

        public BuildExtensionException(string message, Exception inner) : base(message, inner) {
        }
    }
}

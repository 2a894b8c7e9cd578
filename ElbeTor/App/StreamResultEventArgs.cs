/*
 * Event arguments that carry a result stream, a success flag and an optional exception.
 */
using System;
using System.IO;

namespace App
{
    internal class StreamResultEventArgs : EventArgs
    {
        private bool succeeded;
        private Exception error;
        private Stream resultStream;

        /// <summary>
        /// The error field stays null when this constructor is used.
        /// </summary>
        public StreamResultEventArgs(Stream resultStream, bool succeeded)
        {
            this.resultStream = resultStream;
            this.succeeded = succeeded;
        }

        /// <summary>
        /// Succeeded is true only when error is the same reference as ExceptionHolder.Error,
        /// because == on Exception compares references.
        /// </summary>
        public StreamResultEventArgs(Stream resultStream, Exception error)
            : this(resultStream, error == ExceptionHolder.Error)
        {
            this.error = error;
        }

        public bool Succeeded
        {
            get { return succeeded; }
        }

        public Exception Error
        {
            get { return error; }
        }

        public Stream ResultStream
        {
            get { return resultStream; }
        }
    }
}

/*
 * Event arguments that report a transferred byte count against a total byte count.
 */
using System;

namespace App
{
    internal class TransferProgressEventArgs : EventArgs
    {
        private long bytesTransferred;
        private long bytesTotal;

        /// <summary>
        /// Neither value is checked, so the transferred count can be larger than the total.
        /// </summary>
        public TransferProgressEventArgs(long bytesTransferred, long bytesTotal)
        {
            this.bytesTransferred = bytesTransferred;
            this.bytesTotal = bytesTotal;
        }

        public long BytesTransferred
        {
            get { return bytesTransferred; }
        }

        public long BytesTotal
        {
            get { return bytesTotal; }
        }
    }
}

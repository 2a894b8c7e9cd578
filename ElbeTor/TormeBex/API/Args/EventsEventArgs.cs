/*
 * Immutable event argument types for a download: whether a finished download is valid, a progress
 * percentage, release-note HTML, and a cancellation signal. Each one stores its constructor value
 * in a read-only field that a getter exposes.
 */
using System;
using ElbeTor.TormeBex.RSS;

namespace ElbeTor.TormeBex.API.Args
{
    public class DownloadCompletedEventArgs : EventArgs
    {
        private readonly Boolean _isValid;
        
        public DownloadCompletedEventArgs(Boolean isValid)
        {
            _isValid = isValid;
        }

        public Boolean IsValid { get { return _isValid; } }
    }

    public class DownloadProgressEventArgs : EventArgs
    {
        private readonly Double _percent;

        public DownloadProgressEventArgs(Double percent)
        {
            _percent = percent;
        }

        public Double Percent { get { return _percent; } }
    }

    public class ReleaseNotesDownloadCompletedEventArgs : EventArgs
    {
        private readonly String _html;

        public ReleaseNotesDownloadCompletedEventArgs(String htmlValue)
        {
            _html = htmlValue;
        }

        public String HTML { get { return _html; } }
    }

    /// <summary>
    /// Carries no data, so raising the event is the whole signal.
    /// </summary>
    public class DownloadCanceldEventArgs : EventArgs
    {
    }
}

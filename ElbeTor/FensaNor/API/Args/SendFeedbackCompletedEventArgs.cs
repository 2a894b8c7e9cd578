using System;

namespace ElbeTor.FensaNor.API.Args
{
    /// <summary>
    /// Raised once per send: Successful is true when the server took the report (a 2xx answer);
    /// a failed, refused or cancelled send gives false.
    /// </summary>
    public class SendFeedbackCompletedEventArgs : EventArgs
    {
        public SendFeedbackCompletedEventArgs(bool successful)
        {
            Successful = successful;
        }

        public bool Successful { get; private set; }
    }
}

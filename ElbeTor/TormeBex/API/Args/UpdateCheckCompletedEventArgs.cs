/*
 * Event arguments describing how an update check ended: a result reason, the final update feed
 * when one exists, and any error.
 */
using System;

using ElbeTor.TormeBex.RSS;

namespace ElbeTor.TormeBex.API.Args
{
    public class UpdateCheckCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// Used for results without a feed: FinalUpdateRss stays null, and Error is null unless an
        /// exception is passed.
        /// </summary>
        public UpdateCheckCompletedEventArgs(UpdateCheckResults reason, Exception ex = null)
        {

            Reason = reason; Error = ex;
        }

        /// <summary>
        /// Always reports UpdateExist, with Error left null.
        /// </summary>
        public UpdateCheckCompletedEventArgs(XMLRss finalUpdateRss)
        {

            Reason = UpdateCheckResults.UpdateExist;
            
            FinalUpdateRss = finalUpdateRss;
        }

        public UpdateCheckResults Reason { get; private set; }
        public XMLRss FinalUpdateRss { get; private set; }
        public Exception Error { get; private set; }
    }
}

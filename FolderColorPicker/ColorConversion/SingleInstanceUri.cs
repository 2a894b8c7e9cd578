/*
 * Builds the per-user, per-process WCF address through which another instance reaches the running
 * first instance. It combines fixed domain and base parts with a hash of the Windows user name, a
 * service name and the process id.
 */
using System;
using Common.Core.WCFHelpers;
using Common.WinInterop.Cryptography;

namespace ColorConversion
{
    /// <summary>
    /// The address of the service that lets a second instance reach the first one.
    /// </summary>
    public sealed class SingleInstanceUri : WCFUriBase
    {
        /// <summary>
        /// The user name goes through MD5, so the address differs per user without containing the
        /// name itself.
        /// </summary>
        private static string appUserName = HashesEvaluator.GetMD5HashString(Environment.UserName, null);

        public static string AppUserName
        {
            get { return appUserName; }
            set { appUserName = value; }
        }

        public override string Domain
        {
            get { return AppConstants.CompanyName; }
            set { throw new NotSupportedException("Can't set domain."); }
        }

        public override string BaseUriStaticPart
        {
            get { return "FolderColorizer"; }
            set { throw new NotSupportedException("Can't set base uri."); }
        }

        public static SingleInstanceUri CreateForProcess(string processId)
        {
            return new SingleInstanceUri
            {
                UserName = AppUserName,
                ServiceAddr = "FolderColorizerSingleInstanceService",
                Suffix = processId
            };
        }
    }
}

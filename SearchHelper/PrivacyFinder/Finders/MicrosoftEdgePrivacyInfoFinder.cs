/*
 * Registers Microsoft Edge privacy data locations for the shared PrivacyInfoFinderBase search. The
 * constructor reads Edge's install state from the uninstall list and fills _locationPatterns with
 * FileRecursive entries for Cache, History, DownloadsHistory, Cookies, Html5Storage and Session.
 * Unlike the IE finder, it adds no registry or executable paths and does not override
 * FindPrivacyInfo.
 */
using System;
using Common;
using Common.Helpers.UninstallList;
using SearchHelper.ExtensionModule.Finders;
using SearchHelper.PrivacyFinder.PrivacyPath;

namespace SearchHelper.PrivacyFinder.Finders
{
    /// <summary>
    /// Sealed and internal, and all of its behaviour beyond setup comes from PrivacyInfoFinderBase.
    /// </summary>
    internal sealed class MicrosoftEdgePrivacyInfoFinder : PrivacyInfoFinderBase
    {
        /// <summary>
        /// Static, so it is resolved once per process and shared by every instance; Name returns
        /// it.
        /// </summary>
        private static string applicationName = StringLiteralsDecryptor.GetValue("MicrosoftEdgePrivacyInfoFinder.cs_external error_70_for_0");

        /// <summary>
        /// Built once in the constructor and returned unchanged by GetHolderProgram.
        /// </summary>
        private readonly ExtensionHolder _extensionHolder;

        #region Constructors

        /// <summary>
        /// Each pattern is a complete string from StringLiteralsDecryptor and is not joined to a
        /// special-folder root here. How each one maps to a folder depends on that string and on
        /// the base search.
        /// </summary>
        public MicrosoftEdgePrivacyInfoFinder()
        {
            // Same uninstall-list lookup and scope as the IE finder, but for BrowserName.Edge.
            // IsInstalled, VersionBrowser and InstallLocation all come from this one result.
            var browserInfo = SystemUninstallListHelper.GetBrowserInfo(BrowserName.Edge, UninstallListScopeType.WOW6432Node);

            IsInstalled = browserInfo.IsInstalled;
            VersionBrowser = browserInfo.Version;

            // Unlike the IE finder, the holder's display name is read from StringLiteralsDecryptor
            // instead of a constant.
            _extensionHolder = new ExtensionHolder
            {
                Name = StringLiteralsDecryptor.GetValue("MicrosoftEdgePrivacyInfoFinder.cs_external error_70_for_1"),
                ProcessName = StringLiteralsDecryptor.GetValue("MicrosoftEdgePrivacyInfoFinder.cs_external error_70_for_2"),
                InstallLocation = browserInfo.InstallLocation
            };

            #region Microsoft Edge Locations Paths

            // Cache
            _locationPatterns.Add(PrivacyInfoType.Cache, new InfoPath[]
            {
                new InfoPath(InfoPathType.FileRecursive, StringLiteralsDecryptor.GetValue("MicrosoftEdgePrivacyInfoFinder.cs_external error_70_for_3")),
                new InfoPath(InfoPathType.FileRecursive, StringLiteralsDecryptor.GetValue("MicrosoftEdgePrivacyInfoFinder.cs_external error_70_for_4")),
                new InfoPath(InfoPathType.FileRecursive, StringLiteralsDecryptor.GetValue("MicrosoftEdgePrivacyInfoFinder.cs_external error_70_for_5")),
                new InfoPath(InfoPathType.FileRecursive, StringLiteralsDecryptor.GetValue("MicrosoftEdgePrivacyInfoFinder.cs_external error_70_for_6")),
                new InfoPath(InfoPathType.FileRecursive, StringLiteralsDecryptor.GetValue("MicrosoftEdgePrivacyInfoFinder.cs_external error_70_for_7")),
                new InfoPath(InfoPathType.FileRecursive, StringLiteralsDecryptor.GetValue("MicrosoftEdgePrivacyInfoFinder.cs_external error_70_for_8")),
                new InfoPath(InfoPathType.FileRecursive, StringLiteralsDecryptor.GetValue("MicrosoftEdgePrivacyInfoFinder.cs_external error_70_for_9"))
            });

            // History
            _locationPatterns.Add(PrivacyInfoType.History, new InfoPath[]
            {
                new InfoPath(InfoPathType.FileRecursive, StringLiteralsDecryptor.GetValue("MicrosoftEdgePrivacyInfoFinder.cs_external error_70_for_10")),
                new InfoPath(InfoPathType.FileRecursive, StringLiteralsDecryptor.GetValue("MicrosoftEdgePrivacyInfoFinder.cs_external error_70_for_11")),
            });

            // Downloads
            _locationPatterns.Add(PrivacyInfoType.DownloadsHistory, new InfoPath[]
            {
                new InfoPath(InfoPathType.FileRecursive, StringLiteralsDecryptor.GetValue("MicrosoftEdgePrivacyInfoFinder.cs_external error_70_for_12")),
                new InfoPath(InfoPathType.FileRecursive, StringLiteralsDecryptor.GetValue("MicrosoftEdgePrivacyInfoFinder.cs_external error_70_for_13")),
            });

            // Cookies
            _locationPatterns.Add(PrivacyInfoType.Cookies, new InfoPath[]
            {
                new InfoPath(InfoPathType.FileRecursive, StringLiteralsDecryptor.GetValue("MicrosoftEdgePrivacyInfoFinder.cs_external error_70_for_14")),
                new InfoPath(InfoPathType.FileRecursive, StringLiteralsDecryptor.GetValue("MicrosoftEdgePrivacyInfoFinder.cs_external error_70_for_15")),
            });

            // Html5Storage
            _locationPatterns.Add(PrivacyInfoType.Html5Storage, new InfoPath[]
            {
                new InfoPath(InfoPathType.FileRecursive, StringLiteralsDecryptor.GetValue("MicrosoftEdgePrivacyInfoFinder.cs_external error_70_for_16")),
            });

            // Session
            _locationPatterns.Add(PrivacyInfoType.Session, new InfoPath[]
            {
                new InfoPath(InfoPathType.FileRecursive, StringLiteralsDecryptor.GetValue("MicrosoftEdgePrivacyInfoFinder.cs_external error_70_for_17")),
            });
            #endregion
        }

        #endregion

        #region Properties

        /// <summary>
        /// Same value as the static applicationName, so every instance reports the same name.
        /// </summary>
        public override string Name => applicationName;

        #endregion

        #region Methods

        /// <summary>
        /// Returns the same holder instance on every call.
        /// </summary>
        public override ExtensionHolder GetHolderProgram()
        {
            return _extensionHolder;
        }

        #endregion
    }
}

/*
 * Finds Internet Explorer privacy data and registers it for cleanup through the shared
 * PrivacyInfoFinderBase search. The constructor reads IE's install state from the uninstall list.
 * It also fills _locationPatterns with file and registry locations, keyed by PrivacyInfoType.
 * FindPrivacyInfo makes sure Authorization and History records exist and attaches executable paths
 * that run the static cleaners: a PStore sweep, a URL-history clear through COM and, on newer OS
 * versions, an external process. It then hands off to the base search and restores each record's
 * Delete flag afterwards. AllowPrivacySearch blocks a new search for a type until a minute has
 * passed since its last clean.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Common;
using Common.Helpers.UninstallList;
using SearchHelper.ExtensionModule.Finders;
using SearchHelper.PrivacyFinder.COM;
using SearchHelper.PrivacyFinder.PrivacyPath;

namespace SearchHelper.PrivacyFinder.Finders
{
    /// <summary>
    /// Records and patterns belong to each instance. The PStore lock and applicationName are static
    /// and so are shared by every instance.
    /// </summary>
    public class IePrivacyInfoFinder : PrivacyInfoFinderBase
    {
        /// <summary>
        /// Display name given to the ExtensionHolder. Unlike the other strings, it is a plain
        /// constant.
        /// </summary>
        private const string InternetExplorerSubTypeDisplayName = "Internet Explorer";

        /// <summary>
        /// The finder's name, returned by Name. It is the owner name of the records created in
        /// FindPrivacyInfo and a middle path segment in several Cookies and Session locations.
        /// Being static, it is resolved once per process.
        /// </summary>
        private static string applicationName = StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_0");
        /// <summary>
        /// Static lock, so only one PStore sweep in CleanOldIePrivacyData runs at a time across all
        /// instances of this class.
        /// </summary>
        private static readonly object PrivacyDataSyncObj = new object();

        /// <summary>
        /// Built once in the constructor and handed out unchanged by GetHolderProgram.
        /// </summary>
        private readonly ExtensionHolder _extensionHolder;

        #region Constructors

        /// <summary>
        /// All location work happens here, so special folders and the uninstall list are read when
        /// the finder is created, not when it searches. A later change to those folders is not seen
        /// by an existing instance.
        /// </summary>
        public IePrivacyInfoFinder()
        {
            // Browser data is looked up in the WOW6432Node scope of the uninstall list.
            // IsInstalled, VersionBrowser and InstallLocation all come from this single result.
            var browserInfo = SystemUninstallListHelper.GetBrowserInfo(BrowserName.IE, UninstallListScopeType.WOW6432Node);

            IsInstalled = browserInfo.IsInstalled;
            VersionBrowser = browserInfo.Version;

            // Pairs the fixed display name with a process name and the install location found
            // above.
            _extensionHolder = new ExtensionHolder
            {
                Name = InternetExplorerSubTypeDisplayName,
                ProcessName = StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_1"),
                InstallLocation = browserInfo.InstallLocation
            };

            #region IE Locations Paths

            // History
            _locationPatterns.Add(PrivacyInfoType.History, new InfoPath[]
            {
                new InfoPath(InfoPathType.FileRecursive, Environment.GetFolderPath(Environment.SpecialFolder.History)),
                new InfoPath(InfoPathType.FileRecursive,
                    Path.Combine(new[]
                    {
                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                        StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_2"),
                        StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_3"),
                        StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_4"),
                        StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_5")
                    })),
                new InfoPath(InfoPathType.FileRecursive,
                    Path.Combine(new[]
                    {
                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_6"),
                        StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_7"),
                        StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_8"),
                        StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_9")
                    }))
            });

            // All Cache entries are FileRecursive. Apart from the system InternetCache folder,
            // each is a relative path under either the local or the roaming application-data root.
            // One relative path is combined with both roots, so the same folder is covered in each
            // profile location.
            _locationPatterns.Add(PrivacyInfoType.Cache, new InfoPath[]
                                                              {
                                                                  new InfoPath(InfoPathType.FileRecursive, Environment.GetFolderPath(Environment.SpecialFolder.InternetCache)),
                                                                  new InfoPath(InfoPathType.FileRecursive,
                                                                      Path.Combine(
                                                                          Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                                                          StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_10"),
                                                                          StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_11"),
                                                                          StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_12"))),
                                                                  new InfoPath(InfoPathType.FileRecursive,
                                                                      Path.Combine(
                                                                          Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                                                          StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_13"),
                                                                          StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_14"),
                                                                          StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_15"))),
                                                                  new InfoPath(InfoPathType.FileRecursive,
                                                                      Path.Combine(
                                                                          Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                                                          StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_16"),
                                                                          StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_17"),
                                                                          StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_18"))),
                                                                  new InfoPath(InfoPathType.FileRecursive,
                                                                      Path.Combine(
                                                                          Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                                                          StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_19"),
                                                                          StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_20"),
                                                                          StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_21"))),
                                                                  new InfoPath(InfoPathType.FileRecursive,
                                                                      Path.Combine(
                                                                          Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                                                          StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_22"),
                                                                          StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_23"),
                                                                          StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_24"))),
                                                                  new InfoPath(InfoPathType.FileRecursive,
                                                                      Path.Combine(
                                                                          Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                                                          StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_16"),
                                                                          StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_17"),
                                                                          StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_18"))),
                                                                  new InfoPath(InfoPathType.FileRecursive,
                                                                      Path.Combine(new[]
                                                                                       {
                                                                                           Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                                                                           StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_25"),
                                                                                           StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_26"),
                                                                                           StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_27"),
                                                                                           StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_28")
                                                                                       })),
                                                                  new InfoPath(InfoPathType.FileRecursive,
                                                                      Path.Combine(new[]
                                                                                       {
                                                                                           Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                                                                           StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_29"),
                                                                                           StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_30"),
                                                                                           StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_31"),
                                                                                           StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_32")
                                                                                       })),
                                                                  new InfoPath(InfoPathType.FileRecursive,
                                                                      Path.Combine(
                                                                          Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                                                          StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_33"),
                                                                          StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_34"),
                                                                          StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_35"))),
                                                                  new InfoPath(InfoPathType.FileRecursive,
                                                                      Path.Combine(
                                                                          Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                                                          StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_36"),
                                                                          StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_37"),
                                                                          StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_38")))
                                                              });

            // Cookies starts with the system Cookies folder, then adds folders that combine an
            // app-data root with applicationName as a middle segment. One entry starts from
            // Path.GetDirectoryName of the roaming folder, which is its parent directory, so that
            // location sits beside the roaming root rather than inside it.
            _locationPatterns.Add(PrivacyInfoType.Cookies, new InfoPath[]
                                                               {
                                                                   new InfoPath(InfoPathType.FileRecursive, Environment.GetFolderPath(Environment.SpecialFolder.Cookies)),
                                                                   new InfoPath(InfoPathType.FileRecursive,
                                                                       Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                                                                       StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_39"),
                                                                                       applicationName,
                                                                                       StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_40"))),
                                                                   new InfoPath(InfoPathType.FileRecursive,
                                                                       Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                                                                       StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_41"),
                                                                                       applicationName,
                                                                                       StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_42"))),
                                                                   new InfoPath(InfoPathType.FileRecursive,
                                                                       Path.Combine(Path.GetDirectoryName(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)),
                                                                                       StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_43"),
                                                                                       StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_44"),
                                                                                       applicationName,
                                                                                       StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_45"))),
                                                                   new InfoPath(InfoPathType.FileRecursive,
                                                                       Path.Combine(new[]
                                                                                        {
                                                                                            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                                                                            StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_46"),
                                                                                            StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_47"),
                                                                                            StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_48"),
                                                                                            StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_49")
                                                                                        })),
                                                                   new InfoPath(InfoPathType.FileRecursive,
                                                                       Path.Combine(new[]
                                                                                        {
                                                                                            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                                                                            StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_50"),
                                                                                            StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_51"),
                                                                                            StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_52"),
                                                                                            StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_53")
                                                                                        })),
                                                                   new InfoPath(InfoPathType.FileRecursive,
                                                                       Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                                                                       StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_54"),
                                                                                       StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_55"),
                                                                                       StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_56"))),
                                                                   new InfoPath(InfoPathType.FileRecursive,
                                                                       Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                                                                       StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_57"),
                                                                                       StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_58"),
                                                                                       StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_59")))
                                                               });

            // Session data is looked for only under the two application-data roots, each with
            // applicationName as a segment.
            _locationPatterns.Add(PrivacyInfoType.Session, new InfoPath[]
                                                               {
                                                                   new InfoPath(InfoPathType.FileRecursive,
                                                                       Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                                                                       StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_60"),
                                                                                       applicationName,
                                                                                       StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_61"))),
                                                                   new InfoPath(InfoPathType.FileRecursive,
                                                                       Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                                                                       StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_62"),
                                                                                       applicationName,
                                                                                       StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_63")))
                                                               });

            // Authorization is the only type here backed by Registry paths. FindPrivacyInfo also
            // adds the PStore cleaner to the Authorization record.
            _locationPatterns.Add(PrivacyInfoType.Authorization, new InfoPath[]
                                                              {
                                                                  new InfoPath(InfoPathType.Registry, StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_64")),
                                                                  new InfoPath(InfoPathType.Registry, StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_65"))
                                                              });
            #endregion
        }

        #endregion

        #region Properties

        /// <summary>
        /// Same value as the owner name given to the records created in FindPrivacyInfo.
        /// </summary>
        public override string Name => applicationName;

        #endregion

        #region Methods

        /// <summary>
        /// Prepares two records that file patterns alone can't describe, then runs the base search.
        /// It scans Records for the Authorization and History entries and creates any that are
        /// missing, with Parent set to this finder; existing ones have their Paths emptied. It then
        /// adds ExecInfoPath actions and calls base.FindPrivacyInfo. Cancellation is checked for
        /// each record, before the exec paths are built and once at the end.
        /// </summary>
        public override void FindPrivacyInfo(System.Threading.CancellationToken cancellationToken, PrivacyInfoType[] types)
        {

            // If Records holds more than one record of a type, the loop leaves the last one in
            // these variables, and only that one is reused.
            PrivacyInfoRecord authInfo = null;
            PrivacyInfoRecord historyInfo = null;

            // The Delete flags are captured before Paths are cleared and before the base search.
            // They are copied onto the new exec paths as NeedsToBeDeleted and written back onto
            // the records after base.FindPrivacyInfo returns. A newly created record starts from
            // false.
            bool deleteAuthInfo = false;
            bool deleteHistoryInfo = false;

            // Only Authorization and History records are picked out; records of every other type
            // are left untouched here.
            foreach (var record in Records)
            {
                cancellationToken.ThrowIfCancellationRequested();

                if (record.InfoType == PrivacyInfoType.Authorization)
                {
                    authInfo = record;
                    deleteAuthInfo = record.Delete;
                }
                else if (record.InfoType == PrivacyInfoType.History)
                {
                    historyInfo = record;
                    deleteHistoryInfo = record.Delete;
                }
            }

            if (authInfo is null)
            {
                // The new record is added to Records, so a later call finds and reuses it instead
                // of creating another.
                authInfo = new PrivacyInfoRecord(applicationName, PrivacyInfoType.Authorization) { Parent = this };
                Records.Add(authInfo);
            }
            else
            {
                // Clearing instead of appending keeps the exec paths from piling up when
                // FindPrivacyInfo is called repeatedly on the same instance.
                authInfo.Paths.Clear();
            }

            cancellationToken.ThrowIfCancellationRequested();

            // The cleaner is passed as a delegate, so it runs only if the path is executed later,
            // not here. A path whose Pattern comes out null is not added at all.
            var oldAuthPath = new ExecInfoPath(CleanOldIePrivacyData);
            if (oldAuthPath.Pattern != null)
            {
                oldAuthPath.NeedsToBeDeleted = deleteAuthInfo;
                authInfo.Paths.Add(oldAuthPath);
            }

            if (historyInfo is null)
            {
                historyInfo = new PrivacyInfoRecord(applicationName, PrivacyInfoType.History) { Parent = this };
                Records.Add(historyInfo);
            }
            else
            {
                historyInfo.Paths.Clear();
            }

            // DeleteHistory returns a bool, so it is wrapped in a lambda that discards the result.
            // The path's NeedsToBeDeleted follows the History flag.
            var historyPath = new ExecInfoPath(() => { DeleteHistory(); });
            if (historyPath.Pattern != null)
            {
                historyPath.NeedsToBeDeleted = deleteHistoryInfo;
                authInfo.Paths.Add(historyPath);
            }

            // The destination-list cleaner is added only when SystemProfiler.OsVersion, cast to
            // int, is 14 or higher. For example, a value of 13 skips it and 14 adds it; its
            // NeedsToBeDeleted also follows the History flag.
            if ((int)Common.SystemProfiler.OsVersion >= 14)
            {
                var destinationListPath = new ExecInfoPath(CleanDestinationsList);
                if (destinationListPath.Pattern != null)
                {
                    destinationListPath.NeedsToBeDeleted = deleteHistoryInfo;
                    authInfo.Paths.Add(destinationListPath);
                }
            }

            // The base search runs after the records and their exec paths are in place, so it sees
            // them together with the _locationPatterns entries for the requested types.
            base.FindPrivacyInfo(cancellationToken, types);

            // Each record gets back the delete flag saved for it earlier.
            if (authInfo != null)
            {
                authInfo.Delete = deleteAuthInfo;
            }

            if (historyInfo != null)
            {
                historyInfo.Delete = deleteHistoryInfo;
            }

            // A cancellation requested during the base search still surfaces here as
            // OperationCanceledException, even if the base call returned normally.
            cancellationToken.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Deletes every current-user item of one PStore subtype. It enumerates types one at a
        /// time, then each type's subtypes, and reads each subtype's PST_TYPEINFO. It remembers the
        /// type/subtype pair whose display name matches a fixed string, ignoring case; if several
        /// match, the last one found wins. Only when a match exists are that subtype's items
        /// enumerated and deleted one by one. Every failure is swallowed, so the method never
        /// throws to its caller.
        /// </summary>
        private static void CleanOldIePrivacyData()
        {
            try
            {
                lock (PrivacyDataSyncObj)
                {
                    IPStore store;

                    // ret is overwritten by each call and never checked. Control flow depends only
                    // on exceptions and on the fetched counts.
                    int ret = Win32.PStoreCreateInstance(out store, IntPtr.Zero, IntPtr.Zero, 0);

                    IEnumPStoreTypes types;

                    //Enum through types
                    Guid typeGuid = default(Guid), subTypeGuid = default(Guid);
                    // Stays false unless a matching subtype is found, and it gates the deletion
                    // phase below.
                    bool isEnumSubTypeOk = false;
                    ret = store.EnumTypes(PST_KEY.PST_KEY_CURRENT_USER, 0, out types);

                    // Each Next call asks for one element and writes the count it actually fetched
                    // into this variable. The do-while ends after a call that fetches 0.
                    uint fetched = 0;

                    do
                    {
                        Guid type;
                        try
                        {
                            // An exception while fetching the next type ends the type enumeration.
                            // Any match already found is still used in the deletion phase.
                            ret = types.Next(1, out type, ref fetched);
                        }
                        catch (FileNotFoundException)
                        {
                            break;
                        }
                        catch (COMException)
                        {
                            break;
                        }

                        try
                        {
                            IEnumPStoreTypes subTypes;
                            // If EnumSubtypes throws, control reaches the continue below.
                            ret = store.EnumSubtypes(PST_KEY.PST_KEY_CURRENT_USER, ref type, 0, out subTypes);
                            uint subTypesFetched = 0;
                            do
                            {
                                Guid subType;
                                try
                                {
                                    // Same one-at-a-time pattern as the type loop. A COMException
                                    // ends the subtype enumeration for this type only.
                                    ret = subTypes.Next(1, out subType, ref subTypesFetched);
                                }
                                catch (COMException)
                                {
                                    break;
                                }

                                try
                                {
                                    IntPtr ppTypeInfo;
                                    // GetSubtypeInfo returns a pointer to a native PST_TYPEINFO,
                                    // which PtrToStructure copies into a managed struct. A
                                    // COMException here skips only this subtype.
                                    ret = store.GetSubtypeInfo(PST_KEY.PST_KEY_CURRENT_USER, ref type, ref subType, out ppTypeInfo, 0);
                                    PST_TYPEINFO info = (PST_TYPEINFO)Marshal.PtrToStructure(ppTypeInfo, typeof(PST_TYPEINFO));
                                    // The third argument true makes the comparison
                                    // case-insensitive. A match overwrites any pair remembered
                                    // earlier.
                                    if (string.Compare(StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_66"), info.szDisplayName, true) == 0)
                                    {
                                        typeGuid = type;
                                        subTypeGuid = subType;
                                        isEnumSubTypeOk = true;
                                    }
                                }
                                catch (COMException)
                                {
                                }
                            }
                            while (subTypesFetched != 0);
                        }
                        catch (COMException)
                        {
                            // Inside a do-while, continue jumps straight to the while condition. A
                            // type whose subtypes can't be enumerated is therefore skipped, and
                            // the loop is decided by the fetched count of the last successful
                            // Next.
                            continue;
                        }
                    }
                    while (fetched != 0);

                    if (isEnumSubTypeOk)
                    {
                        try
                        {
                            IEnumPStoreItems items;
                            // EnumItems uses the remembered typeGuid and subTypeGuid, not the loop
                            // variables, so the pair found last above is the one whose items are
                            // deleted.
                            ret = store.EnumItems(PST_KEY.PST_KEY_CURRENT_USER, ref typeGuid, ref subTypeGuid, 0, out items);
                            uint itemsFetched = 0;
                            do
                            {
                                string item;
                                try
                                {
                                    // One item name per call. A COMException ends the item
                                    // enumeration, and items not yet reached stay in the store.
                                    ret = items.Next(1, out item, ref itemsFetched);
                                }
                                catch (COMException)
                                {
                                    break;
                                }

                                try
                                {
                                    // A failed delete of one item is ignored, and the loop moves
                                    // on to the next item.
                                    ret = store.DeleteItem(PST_KEY.PST_KEY_CURRENT_USER, ref typeGuid, ref subTypeGuid, item, System.IntPtr.Zero, 0);
                                }
                                catch (COMException)
                                {
                                }
                            }
                            while (itemsFetched != 0);
                        }
                        catch (COMException)
                        {
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Starts an external program under Program Files with fixed arguments and returns at once.
        /// It neither waits for the program nor checks its exit code. If the start fails, for
        /// example because the file is missing, nothing happens.
        /// </summary>
        private static void CleanDestinationsList()
        {
            // For a 32-bit process on 64-bit Windows, this special folder resolves to the x86
            // Program Files directory.
            string programFilesPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            string deleteHistoriesFilePath = System.IO.Path.Combine(programFilesPath, StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_67"));
            try
            {
                Process.Start(deleteHistoriesFilePath, StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_68"));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Clears the URL history through the COM class named by CLSID_CUrlHistory and its
        /// IUrlHistoryStg2 interface. Returns true only when ClearHistory returns 0 (S_OK). A null
        /// type, a failed cast or any other exception gives false.
        /// </summary>
        private static bool DeleteHistory()
        {
            try
            {
                Guid ClsidUrlHistory = new Guid(StringLiteralsDecryptor.GetValue("IePrivacyInfoFinder.cs_external error_0_for_69")); // CLSID_CUrlHistory
                Type objType = Type.GetTypeFromCLSID(ClsidUrlHistory);
                // A null type ends with false before any object is created.
                if (objType == null)
                {
                    return false;
                }

                object urlHistoryObject = Activator.CreateInstance(objType);
                // The cast asks the COM object for IUrlHistoryStg2. If the object lacks that
                // interface, InvalidCastException is thrown, and the outer catch turns it into
                // false.
                IUrlHistoryStg2 history = (IUrlHistoryStg2)urlHistoryObject;
                // Dropping this reference leaves history as the only managed handle, which the
                // finally block releases.
                urlHistoryObject = null;
                if (history == null)
                {
                    return false;
                }

                try
                {
                    return history.ClearHistory() == 0;
                }
                finally
                {
                    // FinalReleaseComObject drops the wrapper's reference count to zero at once
                    // instead of waiting for garbage collection. It runs whether ClearHistory
                    // returns or throws.
                    Marshal.FinalReleaseComObject(history);
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the same holder instance, built in the constructor, on every call.
        /// </summary>
        public override ExtensionHolder GetHolderProgram()
        {
            return _extensionHolder;
        }
        /// <summary>
        /// Allows a search for a type only if it has never been cleaned or its last clean was more
        /// than a minute ago. For example, with a last clean at 10:00:00, a check at 10:00:40 gives
        /// false because 10:01:00 is not earlier than now; at 10:01:05 it gives true. The value
        /// from GetLastCleanTime is compared against local DateTime.Now.
        /// </summary>
        protected override bool AllowPrivacySearch(PrivacyInfoType type)
        {
            DateTime? cleanTime = GetLastCleanTime(type);
            return !cleanTime.HasValue || cleanTime.Value.AddMinutes(1) < DateTime.Now;
        }

        #endregion
    }
}

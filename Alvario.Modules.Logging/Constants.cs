namespace Alvario.Modules.Logging
{
    public static class Constants
    {
        /// <summary>
        /// The event log that the debug-mode writers use, and their sources in it.
        /// </summary>
        public const string StrMessageAlvarioLogEvent = "Alvario";
        public const string StrTitleSrdraLogsGA = "Alvario GA";
        public const string StrTitleSrdraLogsDataHub = "Alvario DataHub";
        public const string StrTitleSrdraLogsMixPanel = "Alvario MixPanel";
        public const string StrTitleSrdraLogsException = "Alvario Exception";
        public const string StrTitleSrdraLogsInfo = "Alvario Info";

        /// <summary>
        /// The folder of the old logs under the application path.
        /// </summary>
        public const string LogFolderName = "Logs";

        /// <summary>
        /// The folders that hold each source's logs among the collected files.
        /// </summary>
        public const string StrNameProgrammLogsCrash = "Crash";
        public const string StrNameProgrammLogsOld = "Old";
        public const string StrNameProgrammLogsCmpc = "Cmpc";
        public const string StrNameProgrammLogsScffm = "Scffm";
        public const string StrNameProgrammLogsUm = "Um";
    }
}

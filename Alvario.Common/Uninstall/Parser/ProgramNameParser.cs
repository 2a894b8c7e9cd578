using System;
using System.Text.RegularExpressions;

namespace Alvario.Common.Uninstall.Parser
{
    /// <summary>
    /// Strips version, architecture and size from a program name: "Foo 1.2 x64" gives "Foo".
    /// </summary>
    public class ProgramNameParser
    {
        public static string ClearProgramName(string programName)
        {
            string openingBracketPattern = @"\(";

            // Заменяем внутреннее содержимое скобок - если программа (nOname v.2.2) до -> (noname) после
            Regex bracketRegex = new Regex($@"(?<={openingBracketPattern}).*(?=\))", RegexOptions.IgnoreCase);
            // Needs at least one separator, so a lone number like "7" isn't matched here.
            Regex versionRegex = new Regex(@"v?(\d+)([\.\-_](\d+))+", RegexOptions.IgnoreCase);
            // Runs before the size pattern, which would cut "64b" out of "64bit" and leave "it".
            Regex bitVersionMatcher = new Regex(@"x86|x64|amd64|32bit|64bit", RegexOptions.IgnoreCase);
            Regex sizedMatcher = new Regex(@"(\d+(m|g)?b)", RegexOptions.IgnoreCase);

            // Заменяем скобки
            var strippedBracketProgram = bracketRegex.Replace(programName, "");

            // Заменяем версию 2.5.x или v3.x
            var strippedVersionProgram = versionRegex.Replace(strippedBracketProgram, "");

            // Заменяем архитектуру x86/x64
            var strippedBitVersion = bitVersionMatcher.Replace(strippedVersionProgram, "");

            // Заменяем размер 1000mb/10gb
            var strippedSizedVersion = sizedMatcher.Replace(strippedBitVersion, "");

            // Заменяем неалфавитные символы в конце строки
            return Regex.Replace(strippedSizedVersion, @"(?<=\p{L})[^\p{L}]+$", "").Trim();
        }
    }
}

using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

namespace Tests.SearchHelper
{
    /// <summary>
    /// A temporary Users folder with the current user's profile and one more; the profile
    /// environment (%USERPROFILE% and the XDG folders behind Mono's AppData) points into it
    /// until disposed (the test classes run one after another).
    /// </summary>
    public sealed class ProfileTree : IDisposable
    {
        static readonly string[] Variables = { "USERPROFILE", "XDG_DATA_HOME", "XDG_CONFIG_HOME" };
        readonly string[] _saved = new string[Variables.Length];

        public string Root { get; } = Path.Combine(Path.GetTempPath(), "sh" + Guid.NewGuid().ToString("N"));
        public string Users => Path.Combine(Root, "Users");
        public string Me => Path.Combine(Users, Environment.UserName);
        public string Other => Path.Combine(Users, "other");
        public string Local => Path.Combine(Me, "AppData", "Local");
        public string Roaming => Path.Combine(Me, "AppData", "Roaming");

        public ProfileTree()
        {
            for (int i = 0; i < Variables.Length; i++)
                _saved[i] = Environment.GetEnvironmentVariable(Variables[i]);
            Directory.CreateDirectory(Local);
            Directory.CreateDirectory(Roaming);
            Directory.CreateDirectory(Other);
            Environment.SetEnvironmentVariable("USERPROFILE", Me);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Local);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Roaming);
        }

        /// <summary>
        /// Writes a file, making its folders; parts may hold Windows-style names, which Linux
        /// keeps as single folder names just as the code under test builds them.
        /// </summary>
        public static string Write(string text, params string[] parts)
        {
            string path = Path.Combine(parts);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Makes the nested folders of a Windows-style relative path, and beside them a link
        /// named with the path itself (one name on Linux), so both spellings reach one folder.
        /// </summary>
        public static string WindowsFolder(string parent, string windowsPath)
        {
            string folder = Path.Combine(parent, windowsPath.TrimEnd('\\').Replace('\\', Path.DirectorySeparatorChar));
            string link = Path.Combine(parent, windowsPath);
            Directory.CreateDirectory(folder);
            Assert.Equal(0, symlink(folder, link));
            return link;
        }

        [DllImport("libc")]
        static extern int symlink(string target, string link);

        public static void Wait(ManualResetEventSlim signal)
        {
            Assert.True(signal.Wait(TimeSpan.FromSeconds(15)), "timed out");
        }

        public void Dispose()
        {
            for (int i = 0; i < Variables.Length; i++)
                Environment.SetEnvironmentVariable(Variables[i], _saved[i]);
            try { Directory.Delete(Root, true); } catch { }
        }
    }
}

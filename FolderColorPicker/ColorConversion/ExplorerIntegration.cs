using System;
using System.IO;
using Microsoft.Win32;

namespace ColorConversion
{
    /// <summary>
    /// The folder context menu of the current user: a submenu with one entry per palette colour,
    /// each starting the program with /c:"name" and the folder, one that restores the folder's own
    /// icon (/c:_) and one without a colour, which opens the main window.
    /// </summary>
    public static class ExplorerIntegration
    {
        public const string MenuKeyPath = @"Software\Classes\Directory\shell\FolderColorizer2";

        /// <summary>
        /// Rewrites the menu so it matches the palette.
        /// </summary>
        public static void CheckIntegration()
        {
            var executable = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AppConstants.ExecutableName);
            Registry.CurrentUser.DeleteSubKeyTree(MenuKeyPath, false);
            using (var menu = Registry.CurrentUser.CreateSubKey(MenuKeyPath))
            {
                menu.SetValue("MUIVerb", AppConstants.ApplicationName);
                menu.SetValue("Icon", executable);
                menu.SetValue("SubCommands", string.Empty);
                using (var commands = menu.CreateSubKey("shell"))
                {
                    var index = 0;
                    foreach (var colorData in ColorCollection.Collection)
                        AddCommand(commands, index++, colorData.Name, string.Format("\"{0}\" /c:\"{1}\" \"%1\"", executable, colorData.Name));

                    AddCommand(commands, index++, "Restore default icon", string.Format("\"{0}\" /c:_ \"%1\"", executable));
                    AddCommand(commands, index, "Custom color...", string.Format("\"{0}\" \"%1\"", executable));
                }
            }
        }

        /// <summary>
        /// Key names keep the entries in palette order, since the shell sorts them by name.
        /// </summary>
        private static void AddCommand(RegistryKey commands, int index, string text, string commandLine)
        {
            using (var command = commands.CreateSubKey(index.ToString("D3")))
            {
                command.SetValue("MUIVerb", text);
                using (var commandKey = command.CreateSubKey("command"))
                    commandKey.SetValue(string.Empty, commandLine);
            }
        }
    }
}

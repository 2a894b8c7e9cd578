/*
 * Fixed names shared by other code: the company and application names build WorkDirectory's folder
 * path, the AllaRoSettings values and the popup title.
 */
using System.Security.Cryptography;
using Common;
using Common.Core;
using Common.Factories;
using System.Windows;

namespace ColorConversion
{
    public static class AppConstants
    {
        public const string CompanyName = "Dratedex";

        public const string ApplicationName = "Folder Colorizer 2";

        public const string ExecutableName = "FolderColorPicker.exe";
    }
}

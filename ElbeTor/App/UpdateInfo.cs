/*
 * Holds the kind and version of an available update as two plain read-write properties with no
 * checks, so Version stays null until assigned.
 */
namespace App
{
    using System;
    using System.Windows;
    using ElbeTor.TormeBex.API;

    internal class UpdateInfo
    {
        private UpdateKind _kind;
        private Version _version;

        public UpdateKind Kind
        {
            get
            {
                return _kind;
            }
            set
            {
                _kind = value;
            }
        }

        public Version Version
        {
            get
            {
                return _version;
            }
            set
            {
                _version = value;
            }
        }
    }
}

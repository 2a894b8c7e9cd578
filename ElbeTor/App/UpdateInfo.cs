namespace App
{
    using System;
    using System.Windows;
    using ElbeTor.TormeBex.API;

    /// <summary>
    /// Pairs the kind of an available update with its version; both are null or default until
    /// assigned.
    /// </summary>
    internal class UpdateInfo
    {
        private UpdateKind _type;
        private Version _version;

        public UpdateKind Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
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

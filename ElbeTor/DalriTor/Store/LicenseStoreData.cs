/*
 * Plain record of three strings that LicenseStore serializes to and deserializes from its XML
 * settings file.
 */
namespace ElbeTor.DalriTor.Store
{
    public class LicenseStoreData
    {
        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to create instances while
        /// reading.
        /// </summary>
        public LicenseStoreData()
        {
        }

        public string Version
        {
            get;
            set;
        }

        public string Hash
        {
            get;
            set;
        }

        public string Data
        {
            get;
            set;
        }
    }
}

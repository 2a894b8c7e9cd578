namespace SearchHelper.ExtensionModule.Extensions
{
    public class ChromeExtension : Extension
    {
        /// <summary>
        /// The extension's id: the name of its folder.
        /// </summary>
        public string CLSID { get; set; }
    }
}

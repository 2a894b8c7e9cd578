using System.Resources;

namespace Alvario.Modules.Language.Managers
{
    /// <summary>
    /// Gives the text of a translation key in the user's interface culture. The English texts are
    /// in TranslationManager.resx; a key without a text is shown as it is.
    /// </summary>
    public class TranslationManager
    {
        private static readonly TranslationManager instance = new TranslationManager();

        private readonly ResourceManager resources = new ResourceManager(typeof(TranslationManager));

        public static TranslationManager Instance
        {
            get { return instance; }
        }

        public string Translate(string key)
        {
            return this.resources.GetString(key) ?? key;
        }
    }
}

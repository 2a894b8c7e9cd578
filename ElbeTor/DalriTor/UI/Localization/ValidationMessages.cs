namespace ElbeTor.DalriTor.UI.Localization
{
    /// <summary>
    /// Field validation messages of the activation dialog by code: E000 activation code,
    /// E020 name, E021 e-mail.
    /// </summary>
    public class ValidationMessages
    {
        public static readonly ValidationMessages Current = new ValidationMessages();

        public string Get(string code)
        {
            switch (code)
            {
                case "E000": return "The activation code is not valid.";
                case "E020": return "Please enter your name.";
                case "E021": return "Please enter a valid e-mail address.";
            }
            return code;
        }
    }
}

using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace ElbeTor.AllaRo.UI.Common.ValidationRules
{
    /// <summary>
    /// Accepts one address of the form name@domain.tld, with no spaces.
    /// </summary>
    public class EmailValidationRule : ValidationRule
    {
        private static readonly Regex EmailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s.]+$", RegexOptions.Compiled);

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var text = value as string;
            if (string.IsNullOrWhiteSpace(text) || !EmailPattern.IsMatch(text.Trim()))
                return new ValidationResult(false, "Please enter a valid e-mail address.");
            return ValidationResult.ValidResult;
        }
    }
}

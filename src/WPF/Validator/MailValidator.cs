/*
 * Validation rule that passes the value, cast to string, to RegexUtilities.IsValidEmail; any
 * exception, including a failed cast, becomes a failed result with the invalid-email message.
 */
namespace Telmeria.Sysatia.Sync.WPF.Validator
{
    using Telmeria.Sysatia.Sync.Miscellaneous;
    using System;
    using System.Globalization;
    using System.Windows.Controls;

    public class MailValidator : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            try
            {
                return new ValidationResult(new RegexUtilities().IsValidEmail((string)value), Translations.INVALID_EMAIL);
            }
            catch (Exception)
            {
                return new ValidationResult(false, Translations.INVALID_EMAIL);
            }
        }
    }
}

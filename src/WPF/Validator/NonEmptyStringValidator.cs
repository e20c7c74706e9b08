/*
 * Validation rule that fails a string that is empty or made only of spaces, tabs, carriage returns
 * and line feeds, with FieldName at the start of the message.
 */
namespace Telmeria.Sysatia.Sync.WPF.Validator
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Windows.Controls;

    public class NonEmptyStringValidator : ValidationRule
    {
        public string FieldName { get; set; }
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            try
            {
                // Line breaks become spaces so one count covers them; "\r\n\t" has length 3 and 3
                // blanks, so it fails. A null value throws here and gets the "invalide" message.
                var val = ((string)value).Replace('\n', ' ').Replace('\r', ' ');
                // Checks for an empty or whitespace-only string.
                if (val.Length == 0 || val.Length == val.Count(c => c == ' ' || c == '\t'))
                    return new ValidationResult(false, FieldName + " vide");
            }
            catch (Exception)
            {
                return new ValidationResult(false, FieldName + " invalide");
            }
            return new ValidationResult(true, null);
        }
    }
}

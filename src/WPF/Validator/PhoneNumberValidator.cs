/*
 * Validation rule that accepts any string or null, since it only tries the cast; a value of
 * another type throws and fails with a fixed message.
 */
namespace Telmeria.Sysatia.Sync.WPF.Validator
{
    using System;
    using System.Globalization;
    using System.Windows.Controls;

    public class PhoneNumberValidator : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            try
            {
                var val = (string)value;
            }
            catch (Exception)
            {
                return new ValidationResult(false, "Numéro de téléphone invalide");
            }
            return new ValidationResult(true, null);
        }
    }
}

/*
 * Validation rule that passes only when the value is a string naming an existing directory; a
 * value of another type throws on the cast and fails with the same message.
 */
namespace Telmeria.Sysatia.Sync.WPF.Validator
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Windows.Controls;

    class ExistingFolderValidator : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            try
            {
                return new ValidationResult(Directory.Exists((string)value), Translations.DIRECTORY_NOT_FOUND);
            }
            catch (Exception)
            {
                return new ValidationResult(false, Translations.DIRECTORY_NOT_FOUND);
            }
        }
    }
}

/*
 * Validates strings against regular expressions. Each check returns a pair: a flag, and an error
 * message in French that is null when the value passes. CheckEmail and CheckPassword only choose
 * the pattern and the field name that CheckItem puts in its messages. The pair has the same shape
 * as the check functions that TextFieldChecker accepts.
 */
using System.Text.RegularExpressions;

namespace TALNENOR.ViewModels.Common
{
    public static class RegularExpressionsHandler
    {
        public static (bool, string) CheckEmail(string email)
        {
            return CheckItem(email, "email", "(?i)^(?(\")(\".+?(?<!\\\\)\"@)|(([0-9a-z]((\\.(?!\\.))|[-!#\\$%&'\\*\\+/=\\?\\^`\\{\\}\\|~\\w])*)(?<=[0-9a-z])@))(?(\\[)(\\[(\\d{1,3}\\.){3}\\d{1,3}\\])|(([0-9a-z][-\\w]*[0-9a-z]*\\.)+[a-z0-9][\\-a-z0-9]{0,22}[a-z0-9]))$");
        }

        public static (bool, string) CheckPassword(string password)
        {
            // The pattern accepts 8 to 16 characters with no whitespace, and needs at least one
            // digit, one uppercase letter and one lowercase letter somewhere in the value.
            return CheckItem(password, "mot de passe", "^(?=.*\\d)(?=.*[A-Z])(?=.*[a-z])([^\\s]){8,16}$");
        }

        /// <summary>
        /// A null or empty value gives the empty-field message and never reaches the regex. A
        /// mismatch gives the invalid message. A match returns (true, null).
        /// </summary>
        public static (bool, string) CheckItem(string value, string itemMessage, string pattern)
        {
            bool isCorrect = true;
            string errorMessage = null;

            if (string.IsNullOrEmpty(value))
            {
                errorMessage = "Erreur champ " + itemMessage + " vide";
                isCorrect = false;
            }
            else if (!Regex.IsMatch(value, pattern))
            {
                errorMessage = "Erreur " + itemMessage + " invalide";
                isCorrect = false;
            }

            return (isCorrect, errorMessage);
        }
    }
}

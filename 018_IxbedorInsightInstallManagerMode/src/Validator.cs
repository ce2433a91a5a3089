/*
 * Holds the static checks used by the settings classes: whether a name fits an IIS object, whether
 * a database name has no dot, and whether a password is strong. Each check returns true when the
 * input passes.
 */
namespace Ixbedor.Insight.InstallManager.Model
{
    using System.Linq;

    internal class Validator
    {
        private const string ForbiddenSymbols = "~!@#$%^&*()_+=,:;\"[]{}'\\|<>?/";
        private const string DBForbiddenSymbols = ".";

        /// <summary>
        /// The name must be non-null, because Trim is called on it. Whitespace-only input returns
        /// false. Each forbidden character is then looked for, so "My Site" passes, while "Site#1"
        /// and "App_Pool" fail.
        /// </summary>
        public static bool IsNameValid(string name)
        {
            if (string.IsNullOrEmpty(name.Trim())) return false;

            return ForbiddenSymbols.All(forbiddenSymbol => name.IndexOf(forbiddenSymbol) == -1);
        }

        /// <summary>
        /// Only "." is forbidden, so "db.main" fails and "dbmain" passes. A null name throws, which
        /// is why callers check for null first.
        /// </summary>
        public static bool IsDBNameValid(string name)
        {
           return DBForbiddenSymbols.All(forbiddenSymbol => name.IndexOf(forbiddenSymbol) == -1);

        }

        /// <summary>
        /// A password needs at least 8 characters and at least one ASCII letter, one digit and one
        /// symbol. Symbols are the codes 23–47, 58–64, 91–96 and 123–126. Example: "Passw0rd!" has
        /// 9 characters, the letter P, the digit 0, and "!" (33), so it returns true. "abcdefg1"
        /// has no symbol and returns false.
        /// </summary>
        public static bool IsPasswordStrength(string password)
        {
            if (password.Length < 8) 
                return false;

            bool hasLetter = false;
            bool hasDigit = false;
            bool hasSpec = false;

            foreach (var symbol in password)
            {
                if ((symbol >= 'A' && symbol <= 'Z') || (symbol >= 'a' && symbol <= 'z'))
                {
                    hasLetter = true;
                }
                if (symbol >= '0' && symbol <= '9')
                {
                    hasDigit = true;
                }
                if ((symbol >= 23 && symbol <= 47) || (symbol >= 58 && symbol <= 64) 
                    || (symbol >= 91 && symbol <= 96) || (symbol >= 123 && symbol<= 126))
                {
                    hasSpec = true;
                }
                // The loop stops as soon as all three kinds have been seen. The result is the same
                // as checking every character.
                if (hasLetter && hasDigit && hasSpec)
                {
                    break;
                }
            }

            return (hasLetter && hasDigit && hasSpec);
        }
    }
}

/*
 * Checks a plain password against a stored hash using one shared PasswordHasher. It returns false
 * for an empty hash, a null password, a badly formed hash or a wrong password.
 */
using AlviLin.DataDomain.Common.Models.Identity;
using Microsoft.AspNetCore.Identity;

namespace AlviLin.Device.Foundation.Auth
{
    /// <summary>
    /// Checks a password against an ASP.NET Core Identity password hash (the users' stored hashes).
    /// </summary>
    public static class CryptoV2
    {
        private static readonly PasswordHasher<AlviLinUser> Hasher = new PasswordHasher<AlviLinUser>();

        public static bool VerifyHashedPassword(string hashedPassword, string password)
        {
            if (string.IsNullOrEmpty(hashedPassword) || password == null)
                return false;
            try
            {
                // Only Failed is rejected, so SuccessRehashNeeded also counts as a match. The user
                // argument is passed as null.
                return Hasher.VerifyHashedPassword(null, hashedPassword, password) != PasswordVerificationResult.Failed;
            }
            catch (System.FormatException)
            {
                return false;
            }
        }
    }
}

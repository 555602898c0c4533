/*
 * Checks a plain password against a stored hash by handing both to CryptoV2.VerifyHashedPassword.
 * It writes only the true or false result to the console before returning it.
 */
using AlviLin.Device.Interfaces;
using AlviLin.DataDomain.Common.Models.Identity;
using System;
using AlviLin.DataDomain.Common.Models;

namespace AlviLin.Device.Foundation.Auth
{
    public class UserAuthenticator
    {
        public bool VerifyHashedPassword(string hashedPassword, string password)
        {
            bool isMatch = CryptoV2.VerifyHashedPassword(hashedPassword, password);
            System.Console.WriteLine("CryptoV2 : " + isMatch.ToString());
            return isMatch;
        }
    }
}

/*
 * Implements IUserValidator by building a new UserAuthenticator on each call and returning its
 * result. It writes a start line and the result to the console around the check. No state is kept
 * between calls, so calls are independent of each other.
 */
using AlviLin.DataDomain.Common.Models.Identity;
using AlviLin.Device.Interfaces;
using System;
using Microsoft.AspNetCore.Cryptography.KeyDerivation;
using System.Security.Cryptography;
using System.Security.Principal;

namespace AlviLin.Device.Foundation.Auth
{
    public class UserValidator : IUserValidator
    {
        public bool VerifyHashedPassword(string hashedPassword, string password)
        {
            System.Console.WriteLine("VerifyHashedPassword started");
            var authenticator = new UserAuthenticator();
            var isMatch = authenticator.VerifyHashedPassword(hashedPassword, password);
            System.Console.WriteLine("VerifyHashedPassword result : " + isMatch.ToString());
            return isMatch;
        }
    }
}

/*
 * Verifies a plain password against its stored hash and reports the outcome as a bool.
 */
namespace AlviLin.Device.Interfaces
{
    public interface IUserValidator
    {
        bool VerifyHashedPassword(string hashedPassword, string password);
    }
}

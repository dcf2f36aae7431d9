/*
 * Declares UserAccount lookup and existence by username, insert returning an int, and per-user
 * updates of the password hash, salt and change flag, or of the last login.
 */
using Talromex.Models;

namespace Talromex.Repositories
{
    public interface IUserRepository
    {
        UserAccount GetByUsername(string username);
        bool Exists(string username);
        int Insert(UserAccount user);
        void UpdatePassword(int userId, string hash, string salt, bool mustChangePassword);
        void UpdateLastLogin(int userId);
    }
}

/*
 * Declares a contract whose only member returns the database path as a string.
 */
using SYRATO.Database;

namespace SYRATO.Database
{
    public interface IDbHelper
    {
        public string GetDbPath();
    }

}

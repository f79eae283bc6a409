/*
 * Declares an empty settings class with no members or behavior.
 */
namespace TELTALIA.DataAccess
{
    public class SynchronizedUserSettings
    {
    }
}

/*
 * The user's right; Player is 0 and therefore the default value.
 */
namespace TELTALIA.Models
{
    public enum UserRight
    {
        Player,
        ExpiredCoach
    }
}

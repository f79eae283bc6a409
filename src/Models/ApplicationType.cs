/*
 * Distinguishes the two kinds of application: Coach and Player.
 */
namespace TELTALIA.Models
{
    public enum ApplicationType
    {
        Coach,
        Player
    }
}

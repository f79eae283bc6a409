/*
 * Declares Organisation, a model class that carries no data.
 */
namespace TELTALIA.Models
{
    public class Organisation
    {
    }
}

using TELTALIA.Models;

namespace TELTALIA.DataAccess
{
    public interface IBackgroundColorRepository
    {
        /// <summary>
        /// Null when there is no colour with this id.
        /// </summary>
        AppBackgroundColor GetById(int id);
    }
}

using TELTALIA.Models;

namespace TELTALIA.DataAccess
{
    public interface ISceneRepository
    {
        void Update(Scene scene);
        /// <summary>
        /// Removes the scene and its places in packages.
        /// </summary>
        void Remove(Scene scene);
    }
}

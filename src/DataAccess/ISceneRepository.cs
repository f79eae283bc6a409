using System.Collections.Generic;
using TELTALIA.Models;

namespace TELTALIA.DataAccess
{
    public interface ISceneRepository
    {
        void Add(Scene scene);
        /// <summary>
        /// Every scene of the user, hidden ones included, in the order they were added.
        /// </summary>
        IEnumerable<Scene> GetAll();
        void Update(Scene scene);
        /// <summary>
        /// Removes the scene and its places in packages.
        /// </summary>
        void Remove(Scene scene);
    }
}

using System.Collections.Generic;
using System.Linq;
using TELTALIA.Models;

namespace TELTALIA.Helpers
{
    public static class PackageHelper
    {
        /// <summary>
        /// The package's scene list with the scene added at its end; a scene already listed is
        /// not added again. The result is what IPackageRepository.UpdateSceneInPackage stores.
        /// </summary>
        public static List<SceneInPackage> AddSceneToPackage(Scene scene, Package package, IEnumerable<SceneInPackage> scenesInPackage)
        {
            var result = scenesInPackage.ToList();
            if (!result.Any(x => x.Scene.Id == scene.Id))
            {
                result.Add(new SceneInPackage { Scene = scene });
            }
            return result;
        }
    }
}

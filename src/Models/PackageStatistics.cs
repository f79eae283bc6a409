/*
 * Counts how many scenes of each type a package's scene list holds, making one pass over the
 * collection per type.
 */
using System.Collections.ObjectModel;
using System.Linq;

namespace TELTALIA.Models
{
    /// <summary>
    /// How many scenes of each type a package lists.
    /// </summary>
    public class PackageStatistics
    {
        public int NumberOfAnimations { get; set; }
        public int NumberOfPictures { get; set; }
        public int NumberOfVideos { get; set; }

        /// <summary>
        /// Every item must have a non-null Scene. An empty collection gives zero for all three
        /// counts. Example: scene types Animation, Video, Video give 1 animation, 0 pictures and 2
        /// videos.
        /// </summary>
        public static PackageStatistics CalculateFromScenes(ObservableCollection<SceneInPackage> scenes)
        {
            return new PackageStatistics
            {
                NumberOfAnimations = scenes.Count(x => x.Scene.Type == SceneType.Animation),
                NumberOfPictures = scenes.Count(x => x.Scene.Type == SceneType.Picture),
                NumberOfVideos = scenes.Count(x => x.Scene.Type == SceneType.Video)
            };
        }
    }
}

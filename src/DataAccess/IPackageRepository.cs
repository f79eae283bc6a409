using System;
using System.Collections.Generic;
using TELTALIA.Models;

namespace TELTALIA.DataAccess
{
    public interface IPackageRepository
    {
        /// <summary>
        /// Arguments are (package, group).
        /// </summary>
        event Action<Package, Package> AddedPackageToGroup;

        /// <summary>
        /// Packages in no group; calendar copies are left out.
        /// </summary>
        IEnumerable<Package> GetTopPackages();
        IEnumerable<Package> GetPackagesInGroup(Package group);
        /// <summary>
        /// Single packages the user made, calendar copies left out.
        /// </summary>
        int GetCreatedPackageCount();
        Package GetById(Guid id);
        /// <summary>
        /// The package downloaded from the article with this uid, or null; calendar copies are left out.
        /// </summary>
        Package GetByUid(long uid);
        void Add(Package package);
        void Update(Package package);
        void Remove(Package package);
        void AddPackageToGroup(Package group, Package package);
        void RemovePackageFropGroup(Package group, Package package);
        IEnumerable<SceneInPackage> GetAllScenesInPackage(Package package);
        /// <summary>
        /// Replaces the package's scene list with the given one, in its order.
        /// </summary>
        void UpdateSceneInPackage(Package package, IEnumerable<SceneInPackage> scenesInPackage);
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using TELTALIA.DataAccess;
using TELTALIA.Models;

namespace TELTALIA.Helpers
{
    /// <summary>
    /// A package as it is shared with another user: a zip archive with the entry "package.json"
    /// (the package with its visible scenes and its team) and each scene's file, named by the
    /// scene's id as in the scenes folder.
    /// </summary>
    public class ShareHelper
    {
        private const string _packageEntry = "package.json";

        private IHCVApplication _application;
        private IPackageRepository _packageRepository;
        private ITeamRepository _teamRepository;

        public ShareHelper(IHCVApplication application, IPackageRepository packageRepository, ITeamRepository teamRepository)
        {
            _application = application;
            _packageRepository = packageRepository;
            _teamRepository = teamRepository;
        }

        /// <summary>
        /// Writes the package's archive, named after the package, into a new folder in the
        /// temporary folder and gives its path.
        /// </summary>
        public string CreatePackageArchive(Package package)
        {
            var folder = newTemporaryFolder();
            var archivedPackage = new ArchivedPackage
            {
                Id = package.Id,
                Name = package.Name,
                Description = package.Description,
                Keypoints = package.Keypoints,
                Type = package.Type,
                ScenesInPackage = _packageRepository.GetAllScenesInPackage(package).Where(x => !x.IsHidden).ToList(),
                Team = package.TeamId == null ? null : _teamRepository.GetById(package.TeamId.Value)
            };
            var packageFile = Path.Combine(folder, _packageEntry);
            File.WriteAllText(packageFile, JsonConvert.SerializeObject(archivedPackage));

            var files = new List<string> { packageFile };
            files.AddRange(archivedPackage.ScenesInPackage
                .Select(x => Path.Combine(_application.ScenesFolderPath, x.Scene.Id.ToString()))
                .Where(File.Exists));

            var archivePath = Path.Combine(folder, package.Name + ".zip");
            ZipUtils.Zip(files.ToArray(), archivePath);
            return archivePath;
        }

        /// <summary>
        /// Unpacks a received package's archive into a new folder in the temporary folder.
        /// </summary>
        public PackageArchive ReadPackageArchive(string archivePath)
        {
            var folder = newTemporaryFolder();
            ZipUtils.UnZip(archivePath, folder);
            return new PackageArchive
            {
                Folder = folder,
                Package = JsonConvert.DeserializeObject<ArchivedPackage>(File.ReadAllText(Path.Combine(folder, _packageEntry)))
            };
        }

        private string newTemporaryFolder()
        {
            var folder = Path.Combine(_application.TemporaryFolderPath, Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            return folder;
        }
    }

    /// <summary>
    /// An unpacked package archive: its package and the folder that holds its scenes' files.
    /// </summary>
    public class PackageArchive
    {
        public ArchivedPackage Package { get; set; }
        public string Folder { get; set; }
    }

    /// <summary>
    /// A package as written in its archive: with its scenes and its team.
    /// </summary>
    public class ArchivedPackage : Package
    {
        public Team Team { get; set; }
    }
}

/*
 * Tracks files that other users shared with this user. Packages are kept on disk under a per-user
 * folder and are listed from there. Any other file is a scene: it is written into the scenes
 * folder and registered through the scene repository. GetFilePath tells a caller where to put a
 * received file, and Add records a non-package file as a scene. packagesFolder ties both the
 * listing and the paths to the current UserId.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TELTALIA.Models;
using UnityEngine;

namespace TELTALIA.DataAccess
{
    /// <summary>
    /// A received package is kept as RecievedPackages/{user id}/{file id}/{file name} in
    /// Application.persistentDataPath; any other received file is the scene file of a new scene.
    /// </summary>
    public class RecievedFileRepository : IRecievedFileRepository
    {
        private IHCVApplication _application;
        private IUSerSettings _userSettings;
        private ISceneRepository _sceneRepository;

        public RecievedFileRepository(IHCVApplication application, IUSerSettings userSettings, ISceneRepository sceneRepository)
        {
            _application = application;
            _userSettings = userSettings;
            _sceneRepository = sceneRepository;
        }

        public IEnumerable<RecievedFile> GetRecievedPackages()
        {
            // No folder for this user means nothing has been received, so an empty list is
            // returned instead of letting DirectoryInfo throw.
            if (!Directory.Exists(packagesFolder()))
            {
                return new List<RecievedFile>();
            }
            // Each subfolder name must parse as a Guid, since new Guid throws otherwise. Empty
            // folders are skipped, the oldest comes first, and only the first file found is
            // reported as the package.
            return new DirectoryInfo(packagesFolder()).GetDirectories()
                .Where(x => x.GetFiles().Any())
                .OrderBy(x => x.CreationTimeUtc)
                .Select(x => new RecievedFile { Id = new Guid(x.Name), FileName = x.GetFiles().First().Name, FileType = RecievedFileType.Package })
                .ToList();
        }

        public string GetFilePath(RecievedFile file)
        {
            // A scene's file is stored directly as ScenesFolderPath/{id}, without its file name.
            if (file.FileType != RecievedFileType.Package)
            {
                Directory.CreateDirectory(_application.ScenesFolderPath);
                return Path.Combine(_application.ScenesFolderPath, file.Id.ToString());
            }
            var folder = Path.Combine(packagesFolder(), file.Id.ToString());
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, file.FileName);
        }

        public void Add(RecievedFile file)
        {
            // Packages get no database record, and a scene already stored under the same id is not
            // added twice.
            if (file.FileType == RecievedFileType.Package || _sceneRepository.GetAll().Any(x => x.Id == file.Id))
            {
                return;
            }
            // SceneType is found by the name of the file type, so each non-package
            // RecievedFileType needs a SceneType member with the same name, or Enum.Parse throws.
            _sceneRepository.Add(new Scene
            {
                Id = file.Id,
                Name = file.FileName,
                Type = (SceneType)Enum.Parse(typeof(SceneType), file.FileType.ToString())
            });
        }

        private string packagesFolder()
        {
            return Path.Combine(Application.persistentDataPath, "RecievedPackages", _userSettings.UserId.ToString());
        }
    }
}

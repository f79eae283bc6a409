using System;
using System.IO;

namespace TELTALIA.DataAccess
{
    /// <summary>
    /// File contents kept by the backend (scene files, shared files), moved through HTTPUtilities.
    /// </summary>
    internal static class ServerFiles
    {
        public static string ScenePath(IHCVApplication application, Guid sceneId) => Path.Combine(application.ScenesFolderPath, sceneId.ToString());

        /// <summary>
        /// Downloads into the temporary folder first, so a file already at the destination is
        /// replaced only by a complete download.
        /// </summary>
        public static void Download(IHCVApplication application, Guid fileId, string destinationPath,
            Action onSuccess, Action<int, string> onFail, Action<int, int> onProgress)
        {
            var temporaryPath = Path.Combine(application.TemporaryFolderPath, Guid.NewGuid().ToString());
            HTTPUtilities.CreateDownloadFileRequestFromUrl(ServerRequest.Url(application, "/files/" + fileId), temporaryPath, path =>
            {
                File.Move(path, destinationPath, true);
                onSuccess();
            }, onFail, onProgress).Send();
        }

        public static void Upload(IHCVApplication application, Guid fileId, string filePath, Action onSuccess, Action<int, string> onFail)
        {
            HTTPUtilities.CreateUploadFileRequestFromUrl(ServerRequest.Url(application, "/files/" + fileId), filePath, onSuccess, onFail, null).Send();
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SqliteExtensions.Logging;
using SqliteExtensions.Synchronization;

namespace TELTALIA.DataAccess.AsyncActionProviders
{
    /// <summary>
    /// A scene whose file goes to the backend (Upload) or comes from it.
    /// </summary>
    public class SceneFileDownloadParameter
    {
        public Guid SceneId { get; set; }
        public bool Upload { get; set; }
    }

    /// <summary>
    /// After a synchronization, fetches the files of the scenes other devices added; the scenes
    /// added here send their files up, so other devices can fetch them.
    /// </summary>
    public class SceneFileDownloadProvider : IAsyncActionProvider<SceneFileDownloadParameter>
    {
        private readonly IHCVApplication _application;

        public SceneFileDownloadProvider(IHCVApplication application)
        {
            _application = application;
        }

        public IEnumerable<SceneFileDownloadParameter> ProcessIncomingLogs(LogRepository logs)
        {
            return SceneLogs.SceneIds(logs, LogType.Insert).Select(x => new SceneFileDownloadParameter { SceneId = x });
        }

        public IEnumerable<SceneFileDownloadParameter> ProcessOutgoingLogs(LogRepository logs)
        {
            return SceneLogs.SceneIds(logs, LogType.Insert).Select(x => new SceneFileDownloadParameter { SceneId = x, Upload = true });
        }

        /// <summary>
        /// A file that is already here is not fetched again; a scene without a file here has
        /// nothing to send.
        /// </summary>
        public void ExecuteAction(SceneFileDownloadParameter data, Action<AsyncActionResult, object> onFinished)
        {
            var path = ServerFiles.ScenePath(_application, data.SceneId);
            if (data.Upload ? !File.Exists(path) : File.Exists(path))
            {
                onFinished(AsyncActionResult.Succes, null);
                return;
            }
            SceneLogs.Transfer(_application, data.SceneId, data.Upload, onFinished);
        }
    }

    internal static class SceneLogs
    {
        /// <summary>
        /// The ids of the scenes the logs of this type are about, each once.
        /// </summary>
        public static IEnumerable<Guid> SceneIds(LogRepository logs, LogType type)
        {
            return logs.GetAll().Where(x => x.Type == type && x.EntityType == typeof(Models.Queryable.Scene))
                .Select(x => new Guid(((Models.Queryable.Scene)x.Data).id)).Distinct();
        }

        /// <summary>
        /// Sends the scene's file to the backend, or replaces it with the backend's; the error's
        /// (code, message) is the action's additional data.
        /// </summary>
        public static void Transfer(IHCVApplication application, Guid sceneId, bool upload, Action<AsyncActionResult, object> onFinished)
        {
            Action onSuccess = () => onFinished(AsyncActionResult.Succes, null);
            Action<int, string> onFail = (code, message) => onFinished(AsyncActionResult.Failed, code + " " + message);
            if (upload) ServerFiles.Upload(application, sceneId, ServerFiles.ScenePath(application, sceneId), onSuccess, onFail);
            else ServerFiles.Download(application, sceneId, ServerFiles.ScenePath(application, sceneId), onSuccess, onFail, null);
        }
    }
}

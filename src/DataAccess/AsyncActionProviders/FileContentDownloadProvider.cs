using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SqliteExtensions.Logging;
using SqliteExtensions.Synchronization;

namespace TELTALIA.DataAccess.AsyncActionProviders
{
    /// <summary>
    /// A changed scene whose file goes to the backend (Upload) or comes from it.
    /// </summary>
    public class FileContenActionParameter
    {
        public Guid SceneId { get; set; }
        public bool Upload { get; set; }
    }

    /// <summary>
    /// After a synchronization, replaces the files of the scenes other devices changed with the
    /// backend's; the scenes changed here send their files up.
    /// </summary>
    public class FileContentDownloadProvider : IAsyncActionProvider<FileContenActionParameter>
    {
        private readonly IHCVApplication _application;

        public FileContentDownloadProvider(IHCVApplication application)
        {
            _application = application;
        }

        public IEnumerable<FileContenActionParameter> ProcessIncomingLogs(LogRepository logs)
        {
            return SceneLogs.SceneIds(logs, LogType.Update).Select(x => new FileContenActionParameter { SceneId = x });
        }

        public IEnumerable<FileContenActionParameter> ProcessOutgoingLogs(LogRepository logs)
        {
            return SceneLogs.SceneIds(logs, LogType.Update).Select(x => new FileContenActionParameter { SceneId = x, Upload = true });
        }

        /// <summary>
        /// A scene without a file here has nothing to send.
        /// </summary>
        public void ExecuteAction(FileContenActionParameter data, Action<AsyncActionResult, object> onFinished)
        {
            if (data.Upload && !File.Exists(ServerFiles.ScenePath(_application, data.SceneId)))
            {
                onFinished(AsyncActionResult.Succes, null);
                return;
            }
            SceneLogs.Transfer(_application, data.SceneId, data.Upload, onFinished);
        }
    }
}

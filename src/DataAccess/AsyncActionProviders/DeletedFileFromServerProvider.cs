/*
 * Turns incoming scene delete logs into one parameter per scene id, then deletes that scene's
 * local file when the synchronization layer runs the action. Outgoing logs yield nothing, so
 * deletions made on this device start no action here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SqliteExtensions.Logging;
using SqliteExtensions.Synchronization;

namespace TELTALIA.DataAccess.AsyncActionProviders
{
    /// <summary>
    /// A scene another device removed, whose file is removed here.
    /// </summary>
    public class DeletedFileFromServerParameter
    {
        public Guid SceneId { get; set; }
    }

    public class DeletedFileFromServerProvider : IAsyncActionProvider<DeletedFileFromServerParameter>
    {
        private readonly IHCVApplication _application;

        public DeletedFileFromServerProvider(IHCVApplication application)
        {
            _application = application;
        }

        public IEnumerable<DeletedFileFromServerParameter> ProcessIncomingLogs(LogRepository logs)
        {
            return SceneLogs.SceneIds(logs, LogType.Delete).Select(x => new DeletedFileFromServerParameter { SceneId = x });
        }

        public IEnumerable<DeletedFileFromServerParameter> ProcessOutgoingLogs(LogRepository logs)
        {
            return Enumerable.Empty<DeletedFileFromServerParameter>();
        }

        public void ExecuteAction(DeletedFileFromServerParameter data, Action<AsyncActionResult, object> onFinished)
        {
            // File.Delete does not throw when the file is already gone, so success is still
            // reported; an exception from it reaches the caller and onFinished is not called.
            File.Delete(ServerFiles.ScenePath(_application, data.SceneId));
            onFinished(AsyncActionResult.Succes, null);
        }
    }
}

/*
 * Exchanges synchronization logs with the backend: it asks whether newer logs exist, downloads
 * them into a LogRepository and uploads local ones. Each call names the last server log id the
 * client knows. Every request is authorized with the user settings and answers through callbacks.
 * A log's entity type travels as its full type name and its data as JSON text, so UploadLogs and
 * GetLogs mirror each other through IJsonSerializer and LogHelper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BestHTTP;
using Newtonsoft.Json;
using SqliteExtensions.Logging;
using SqliteExtensions.Synchronization;
using SqliteExtensions.Utilities;

namespace TELTALIA.DataAccess
{
    /// <summary>
    /// The synchronization's access to the backend, which keeps the logged-in user's logs in the
    /// order they were uploaded. A log's data travels as JSON text of its entity type.
    /// </summary>
    public class ServerConnector : IServerConnector
    {
        private readonly IHCVApplication _application;
        private readonly IUSerSettings _userSettings;
        private readonly IJsonSerializer _jsonSerializer;

        public ServerConnector(IHCVApplication application, IUSerSettings userSettings, IJsonSerializer jsonSerializer)
        {
            _application = application;
            _userSettings = userSettings;
            _jsonSerializer = jsonSerializer;
        }

        /// <summary>
        /// Without an answer nothing is reported; the next check asks again.
        /// </summary>
        public void HasChangesOnServer(Guid lastServerLogId, Action<bool> onResult)
        {
            // The response body is read as a single JSON boolean.
            ServerRequest.Create(_application, "/sync/changes?after=" + lastServerLogId, HTTPMethods.Get, null,
                response => onResult(JsonConvert.DeserializeObject<bool>(response.DataAsText)), null)
                .Authorize(_userSettings).Send();
        }

        public void GetLogs(Guid lastServerLogId, LogRepository incomingLogs, Action<GetLogsResponse> onSuccess, Action<GetLogsError, string> onFail)
        {
            // Status code 0 means no response came back and maps to ConnectionFailed; any other
            // failure code is a ServerError.
            ServerRequest.Create(_application, "/sync/logs?after=" + lastServerLogId, HTTPMethods.Get, null, response =>
            {
                var answer = JsonConvert.DeserializeObject<LogsAnswer>(response.DataAsText);
                // Logs are appended to incomingLogs in the order the backend sent them. Each data
                // string is turned back into an object of the type resolved from the log's
                // EntityType name.
                incomingLogs.AddRange(answer.Logs.Select(log =>
                {
                    var entityType = LogHelper.GetEntityTypeFromString(log.EntityType);
                    return new LogEntry { Id = log.Id, Type = log.Type, EntityType = entityType, Data = _jsonSerializer.Deserialize(log.Data, entityType), CreationDate = log.CreationDate };
                }));
                // Only the server's time is handed back here; the logs themselves arrive through
                // incomingLogs.
                onSuccess(new GetLogsResponse { ServerTime = answer.ServerTime });
            }, (code, message) => onFail(code == 0 ? GetLogsError.ConnectionFailed : GetLogsError.ServerError, message))
                .Authorize(_userSettings).Send();
        }

        /// <summary>
        /// The backend refuses (409, OutOfDate) when its last log is not <paramref name="lastServerLogId"/>.
        /// </summary>
        public void UploadLogs(Guid lastServerLogId, LogRepository logsToUpload, Action onSuccess, Action<UploadLogsError, string> onFail)
        {
            // EntityType is sent as the type's FullName, which is the string GetLogs resolves back
            // into a type.
            var logs = logsToUpload.GetAll().Select(log => new ServerLog
            {
                Id = log.Id,
                Type = log.Type,
                EntityType = log.EntityType.FullName,
                Data = _jsonSerializer.Serialize(log.Data),
                CreationDate = log.CreationDate
            }).ToList();
            // The whole list goes in one POST. Failure codes map as follows: 0 becomes
            // ConnectionFailed, 409 becomes OutOfDate, and anything else, for example 500, becomes
            // ServerError.
            ServerRequest.Create(_application, "/sync/logs?after=" + lastServerLogId, HTTPMethods.Post, logs, response => onSuccess(),
                (code, message) => onFail(code == 0 ? UploadLogsError.ConnectionFailed : code == 409 ? UploadLogsError.OutOfDate : UploadLogsError.ServerError, message))
                .Authorize(_userSettings).Send();
        }

        /// <summary>
        /// Wire shape of one log, matched by field name when the JSON is read or written.
        /// </summary>
        private class ServerLog
        {
            public Guid Id;
            public LogType Type;
            public string EntityType;
            public string Data;
            public DateTime CreationDate;
        }

        /// <summary>
        /// Body of the GetLogs answer: the backend's current time and the logs after the given id.
        /// </summary>
        private class LogsAnswer
        {
            public DateTime ServerTime;
            public List<ServerLog> Logs;
        }
    }
}

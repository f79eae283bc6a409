using Microsoft.Data.Sqlite;
using SqliteExtensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SqliteExtensions.Synchronization
{
    public enum SynchronizationStep
    {
        GettingLogsFromServer,
        GetLogsSuccesfull,
        GetLogsWithErrors,
        MergedLogs,
        MergedLogsError,
        InsertingLogs,
        InsertingLogsSuccesfull,
        InsertingLogsWithError,
        UploadingLogsToServer,
        LogsUploadedSuccesfully,
        LogsUploadedWithError,
        ExecutingAsyncActions,
        AsyncActionStarted,
        AsyncActionExecutedSuccesfully,
        AsyncActionExecutedWithError,
        SynchronizationCompleted
    }

    public enum SynchronizationCompletedResults { Succesfull, WithErrors }

    public enum ChangesSource { Local, Server }

    public enum GetLogsError { ConnectionFailed, ServerError }

    /// <summary>
    /// OutOfDate: the server has logs after the position the upload was based on.
    /// </summary>
    public enum UploadLogsError { ConnectionFailed, ServerError, OutOfDate }

    public enum AsyncActionResult { Succes, Failed }

    public class GetLogsResponse
    {
        public DateTime ServerTime { get; set; }
    }

    /// <summary>
    /// The backend that keeps the logs of all devices of a user, in the order they were uploaded.
    /// </summary>
    public interface IServerConnector
    {
        void HasChangesOnServer(Guid lastServerLogId, Action<bool> onResult);
        /// <summary>
        /// Writes the server's logs after <paramref name="lastServerLogId"/> (all of them for
        /// Guid.Empty) into <paramref name="incomingLogs"/>, in their order.
        /// </summary>
        void GetLogs(Guid lastServerLogId, LogRepository incomingLogs, Action<GetLogsResponse> onSuccess, Action<GetLogsError, string> onFail);
        /// <summary>
        /// Appends the logs to the server's, unless the server has logs after
        /// <paramref name="lastServerLogId"/>.
        /// </summary>
        void UploadLogs(Guid lastServerLogId, LogRepository logsToUpload, Action onSuccess, Action<UploadLogsError, string> onFail);
    }

    public class DatabaseTransaction : IDisposable
    {
        private readonly SynchronizationService _service;
        internal SqliteTransaction _transaction;

        public DatabaseTransaction(SynchronizationService service, SqliteTransaction transaction)
        {
            _service = service;
            _transaction = transaction;
        }

        public void Commit() => _transaction.Commit();

        /// <summary>
        /// Without a commit, the work is rolled back.
        /// </summary>
        public void Dispose()
        {
            _transaction.Dispose();
            _service._databaseTransaction = null;
        }
    }

    public class SynchronizationLog
    {
        public long Id { get; set; }
        public Guid LocalLogId { get; set; }
        public Guid ServerLogId { get; set; }
        public DateTime StartedAt { get; set; }
        public bool ForceReset { get; set; }
    }

    public class AsyncAction
    {
        public long Id { get; set; }
        public Type ActionType { get; set; }
        public object Data { get; set; }
    }

    public interface IAsyncActionProvider
    {
        IEnumerable<object> ProcessIncomingLogs(LogRepository logs);
        IEnumerable<object> ProcessOutgoingLogs(LogRepository logs);
        void ExecuteAction(object data, Action<AsyncActionResult, object> onFinished);
    }

    /// <summary>
    /// Finds in the merged logs the work to do after a synchronization (for instance files to
    /// download), and does it. <typeparamref name="T"/> holds what one action needs and is stored
    /// as JSON until the action succeeds.
    /// </summary>
    public interface IAsyncActionProvider<T> : IAsyncActionProvider where T : class
    {
        new IEnumerable<T> ProcessIncomingLogs(LogRepository logs);
        new IEnumerable<T> ProcessOutgoingLogs(LogRepository logs);
        void ExecuteAction(T data, Action<AsyncActionResult, object> onFinished);

        IEnumerable<object> IAsyncActionProvider.ProcessIncomingLogs(LogRepository logs) => ProcessIncomingLogs(logs);
        IEnumerable<object> IAsyncActionProvider.ProcessOutgoingLogs(LogRepository logs) => ProcessOutgoingLogs(logs);
        void IAsyncActionProvider.ExecuteAction(object data, Action<AsyncActionResult, object> onFinished) => ExecuteAction((T)data, onFinished);
    }

    public class AsyncActionWrapper
    {
        private readonly IAsyncActionProvider _provider;

        public AsyncActionWrapper(IAsyncActionProvider provider)
        {
            _provider = provider;
        }

        public void ExecuteAction(object data, Action<AsyncActionResult, object> onFinished) => _provider.ExecuteAction(data, onFinished);
        public IEnumerable<object> ProcessIncomingLogs(LogRepository logs) => _provider.ProcessIncomingLogs(logs).ToList();
        public IEnumerable<object> ProcessOutgoingLogs(LogRepository logs) => _provider.ProcessOutgoingLogs(logs).ToList();
    }

    public class GetLogsSuccesfullProgressReport
    {
        public int NumberOfLogsFromServer { get; set; }
    }

    public class GetLogsWithErrorsProgressReport
    {
        public GetLogsError ErrorType { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class LogsUploadedWithErrorProgressReport
    {
        public UploadLogsError ErrorType { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class ExecutingAsyncActionsProgressReport
    {
        public int NumberOfActionsToExecute { get; set; }
    }

    public class StartedAsyncActionProgressReport
    {
        public int ToExecute { get; set; }
        public int Executing { get; set; }
        public object AsyncActionParameters { get; set; }
    }

    public class FinishedAsyncActionProgressReport : StartedAsyncActionProgressReport
    {
        public AsyncActionResult Result { get; set; }
        public object AdditionalData { get; set; }
    }
}

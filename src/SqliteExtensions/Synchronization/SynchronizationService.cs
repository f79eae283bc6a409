/*
 * Keeps a local SQLite database in step with a server by recording each local insert, update and
 * delete as a row in a Log table and exchanging those rows with the server. Write methods run the
 * entity change and its log entry in one transaction, either the caller's open DatabaseTransaction
 * or a fresh one, and raise NewChanges afterwards; they refuse to run while a synchronization is
 * in progress. Synchronize clears the working tables, downloads server logs, merges them with
 * local logs through ILogMerge, applies the merged incoming logs, uploads the merged outgoing logs
 * and records the outcome as a SynchronizationLog row. Registered action providers turn merged
 * logs into AsyncAction rows, which run one after another with retries once the logs are stored.
 * SynchronizationInProgress stays true from the start of Synchronize until an error handler runs
 * or async action execution ends.
 */
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using SqliteExtensions.DataMigration;
using SqliteExtensions.Logging;
using SqliteExtensions.SimpleOrm;
using SqliteExtensions.Synchronization;
using SqliteExtensions.Utilities;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Reflection;

namespace SqliteExtensions.Synchronization
{
    /// <summary>
    /// One instance holds the single outer transaction, the registered action providers and the
    /// synchronization flag, so the checks in BeginTransaction and
    /// checkForSynchronizationInProgress only cover writes made through this instance.
    /// </summary>
    public class SynchronizationService
    {
        /// <summary>
        /// Batch size for applyLogs: at most this many log rows are loaded per query. Example: 2500
        /// merged incoming logs are read as 1000, 1000 and 500, then an empty batch ends the loop.
        /// </summary>
        private int maxNumberOfLogsInMemory = 1000;
        /// <summary>
        /// Retries after the first attempt for each async action, so a failing action is run at
        /// most three times in one synchronization before it is reported as an error.
        /// </summary>
        private int _maxNumberOfAsyncActionRetries = 2;

        private SqliteConnection _databseConnection;
        private IServerConnector _serverConector;
        private ILogMerge _logMerge;
        private IJsonSerializer _jsonSerializer;
        private IDataMigrator _dataMigrator;
        /// <summary>
        /// Non-null while a transaction opened by BeginTransaction is stored; write and query
        /// methods attach to its inner SqliteTransaction instead of opening their own.
        /// </summary>
        internal DatabaseTransaction _databaseTransaction;
        /// <summary>
        /// One provider wrapper per data type T; readAllAsyncActions resolves each stored action's
        /// type and getWrapperForAction looks it up here.
        /// </summary>
        private Dictionary<Type,AsyncActionWrapper> _registeredActions;
        /// <summary>
        /// Progress callback for the current synchronization only; synchronizationFinished resets
        /// it to null, so progress reports outside a run go nowhere.
        /// </summary>
        private Action<SynchronizationStep, object> _progressDuringSynchronization;
        /// <summary>
        /// Set by CheckForServerChanges when the server reports newer logs and reset only after a
        /// synchronization completes, so HasUnsynchronizedChanges returns true in between without
        /// querying.
        /// </summary>
        private bool _hasChangesOnServer;
        
        public event Action<ChangesSource> NewChanges;
        public event Action<SynchronizationCompletedResults> SynchronizationCompleted;
        /// <summary>
        /// Set at the start of Synchronize and cleared by synchronizationFinished; while true,
        /// Synchronize calls are ignored and the public Insert, Update and Delete methods, and
        /// their Many variants with non-empty lists, throw.
        /// </summary>
        public bool SynchronizationInProgress { get; private set; }

        /// <summary>
        /// Passes a null merger, which the other constructor replaces with the default LogMerge.
        /// </summary>
        public SynchronizationService(SqliteConnection databseConnection, IServerConnector serverConnector, IJsonSerializer jsonSerializer, IDataMigrator dataMigrator) : this(databseConnection, serverConnector, jsonSerializer, dataMigrator, null) { }

        public SynchronizationService(SqliteConnection databseConnection, IServerConnector serverConnector, IJsonSerializer jsonSerializer, IDataMigrator dataMigrator, ILogMerge logMerge)
        {
            _databseConnection = databseConnection;
            _serverConector = serverConnector;
            _jsonSerializer = jsonSerializer;
            _dataMigrator = dataMigrator;
            if (logMerge == null)
            {
                _logMerge = new LogMerge();
            }
            else
            {
                _logMerge = logMerge;
            }
            _registeredActions = new Dictionary<Type, AsyncActionWrapper>();
        }

        /// <summary>
        /// Begins a transaction. Only one transaction at a time is allowed, because when the Synchronization are executed, it is not allowed to insert, update or delete.
        /// </summary>
        public DatabaseTransaction BeginTransaction()
        {
            // Only one outer transaction at a time: a second call while one is stored throws
            // instead of nesting.
            if (_databaseTransaction != null) { throw new InvalidOperationException("There is already a transaction in progress"); }
            var tr = _databseConnection.BeginTransaction();
            // The wrapper is stored in _databaseTransaction, so later writes through this service
            // join it while it is stored.
            _databaseTransaction = new DatabaseTransaction(this, tr);
            return _databaseTransaction;
        }

        /// <summary>
        /// Just a wrapper to run action in a transaction. 
        /// </summary>
        public void ExecuteInTransactionIfAlreadyExists(Action<SqliteTransaction> action)
        {
            executeDatabseAction(action);
        }

        /// <summary>
        /// Runs the action in the caller's open transaction without committing, leaving commit or
        /// rollback to the caller; otherwise opens a transaction, commits it if the action returns
        /// normally, and disposes it. Example: an Insert outside a transaction commits at once,
        /// while three Inserts inside one BeginTransaction become visible together when the caller
        /// commits.
        /// </summary>
        private void executeDatabseAction(Action<SqliteTransaction> action)
        {
            if(_databaseTransaction != null)
            {
                action(_databaseTransaction._transaction);
            }
            else
            {
                using (var tr = BeginTransaction())
                {
                    // If the action throws, Commit is not reached and the exception propagates to
                    // the caller.
                    action(tr._transaction); 
                    tr.Commit();
                }
            }
        }

        /// <summary>
        /// This command inserts the entity in the local database and add a log. A log registers all changes made to the local database. 
        /// This log is synchronized with the logs on the server.
        /// It will raise the NewChanges event. 
        /// Multiple Inserts=>UpdatedLogs can be handled better with the InsertMany method
        /// </summary>
        public void Insert<T>(T entity)
        {
            // Checked before any transaction opens, so no row is written during a synchronization.
            checkForSynchronizationInProgress();
            executeDatabseAction((tr) =>
            {
                insertInternal(entity, tr);
            }
            );
            // Raised after executeDatabseAction returns; inside a caller's transaction the change
            // is not yet committed when listeners are notified.
            raiseNewChanges(ChangesSource.Local);
        }

        /// <summary>
        /// Writes the entity and then its Insert log entry on the same command and transaction, so
        /// both rows are kept or lost together.
        /// </summary>
        private void insertInternal<T>(T entity, SqliteTransaction tr)
        {
            using (var command = _databseConnection.CreateCommand())
            {
                command.Transaction = tr;
                command.Insert(entity);
                command.LogInsert(entity, _jsonSerializer);
            }
        }


        /// <summary>
        /// This command inserts the entity in the local database and add a log. A log registers all changes made to the local database. 
        /// This log is synchronized with the logs on the server. When more insert, update or delete commands are made consecutively InsertMany, UpdateMany and DeleteMany should be used for better performance.
        /// It will raise the NewChanges event. 
        /// </summary>
        public void InsertMany<T>(List<T> entities)
        {
            // An empty list returns at once: no synchronization check, no transaction and no
            // NewChanges event.
            if (entities.Count > 0)
            {
                checkForSynchronizationInProgress();
                executeDatabseAction((tr) =>
                {
                    insertManyInternal(entities, tr);
                }
                );
                raiseNewChanges(ChangesSource.Local);
            }
        }

        /// <summary>
        /// The batch is written first and then logged as a batch, both inside the given
        /// transaction.
        /// </summary>
        private void insertManyInternal<T>(List<T> entities, SqliteTransaction tr)
        {
            using (var command = _databseConnection.CreateCommand())
            {
                command.Transaction = tr;
                command.InsertMany(entities);
                command.LogInsertMany(entities, _jsonSerializer);
            }
        }

        /// <summary>
        /// This command updates the entity in the local database and add a log. A log registers all changes made to the local database. 
        /// This log is synchronized with the logs on the server. 
        /// It will raise the NewChanges event. 
        /// Multiple Inserts/updates/Deletes Logs can be handled better with the InsertMany method
        /// </summary>
        public void Update<T>(T entity)
        {
            checkForSynchronizationInProgress();
            executeDatabseAction((tr) =>
            {
                updateInternal(entity, tr);
            }
            );
            raiseNewChanges(ChangesSource.Local);
        }

        /// <summary>
        /// Same pattern as insertInternal: the row update and its Update log entry share one
        /// transaction.
        /// </summary>
        private void updateInternal<T>(T entity, SqliteTransaction tr)
        {
            using (var command = _databseConnection.CreateCommand())
            {
                command.Transaction = tr;
                command.Update(entity);
                command.LogUpdate(entity, _jsonSerializer);
            }
        }

        /// <summary>
        /// This command updates the entity in the local database and add a log. A log registers all changes made to the local database. 
        /// This log is synchronized with the logs on the server.
        /// This should be used when performing multiple update commands consecutively.
        /// It will raise the NewChanges event.
        /// </summary>
        public void UpdateMany<T>(List<T> entities)
        {
            if (entities.Count > 0)
            {
                checkForSynchronizationInProgress();
                executeDatabseAction((tr) =>
                {
                    updateManyInternal(entities, tr);
                }
                );
                raiseNewChanges(ChangesSource.Local);
            }
        }

        /// <summary>
        /// Public and takes a raw transaction; unlike UpdateMany it neither checks
        /// SynchronizationInProgress nor raises NewChanges.
        /// </summary>
        public void updateManyInternal<T>(List<T> entities, SqliteTransaction tr)
        {
            using (var command = _databseConnection.CreateCommand())
            {
                command.Transaction = tr;
                command.UpdateMany(entities);
                command.LogUpdateMany(entities, _jsonSerializer);
            }
        }

        /// <summary>
        /// This command deletes the entity from the local database and add a log. A log registers all changes made to the local database. 
        /// This log is synchronized with the logs on the server.
        /// It will raise the NewChanges event. 
        /// Multiple Inserts=>UpdatedLogs can be handled better with the InsertMany method
        /// </summary>
        public void Delete<T>(T entity)
        {
            checkForSynchronizationInProgress();
            executeDatabseAction((tr) =>
            {
                deleteInternal(entity, tr);
            }
            );
            raiseNewChanges(ChangesSource.Local);
        }

        /// <summary>
        /// Like updateManyInternal, callable directly with a transaction and without the
        /// synchronization check or NewChanges event; the delete and its log entry share that
        /// transaction.
        /// </summary>
        public void deleteInternal<T>(T entity, SqliteTransaction tr)
        {
            using (var command = _databseConnection.CreateCommand())
            {
                command.Transaction = tr;
                command.Delete(entity);
                command.LogDelete(entity, _jsonSerializer);
            }
        }



        /// <summary>
        /// This command deletes the entity in the local database and add a log. A log registers all changes made to the local database.
        /// This log is synchronized with the logs on the server.
        /// This should be used when performing multiple consecutive delete commands.
        /// It will raise the NewChanges event.
        /// </summary>
        public void DeleteMany<T>(List<T> entities)
        {
            if (entities.Count > 0)
            {
                checkForSynchronizationInProgress();
                executeDatabseAction((tr) =>
                {
                    deleteManyInternal(entities, tr);
                }
                );
                raiseNewChanges(ChangesSource.Local);
            }
        }

        public void deleteManyInternal<T>(List<T> entities, SqliteTransaction tr)
        {
            using (var command = _databseConnection.CreateCommand())
            {
                command.Transaction = tr;
                command.DeleteMany(entities);
                command.LogDeleteMany(entities, _jsonSerializer);
            }
        }
        

        /// <summary>
        /// When the query is a select, the rows in the database will be returned actual entities. Use for complex queries, when the classes don't have the ORM Attributes needed for normal querys
        /// Only execute the query in a transaction or readonly database.
        /// </summary>
        public List<T> Query<T>(string query)
        {
            using (var command = _databseConnection.CreateCommand())
            {
                // Reads through the outer transaction when one is stored, so that transaction's
                // uncommitted writes are visible; otherwise the command has no transaction.
                command.Transaction = _databaseTransaction?._transaction;
                return command.Query<T>(query);
            }
        }

        /// <summary>
        /// When the query is a select, the rows in the database will be returned actual entities. Use for complex queries, when the classes don't have the ORM Attributes needed for normal querys
        /// Only execute the query in a transaction or readonly database.
        /// </summary>
        public List<T> Query<T>(string query, object parameters)
        {
            using (var command = _databseConnection.CreateCommand())
            {
                // Same transaction handling as the single-argument overload; parameters is passed
                // on to the ORM query.
                command.Transaction = _databaseTransaction?._transaction;
                return command.Query<T>(query, parameters);
            }
        }

        /// <summary>
        /// Guard used by Insert, Update, Delete and their Many variants; queries are not blocked.
        /// </summary>
        private void checkForSynchronizationInProgress()
        {
            if (SynchronizationInProgress)
            {
                throw new InvalidOperationException("It is not allowed to insert, update or delete during synchronization.");
            }
        }

        /// <summary>
        /// Registers an action that should be exected at the end of synchronization. Normally a synchronization action should update the state of the client, 
        /// when an action is added on the server after a client synchronized. 
        /// </summary>
        public void RegisterAsyncAction<T>(IAsyncActionProvider<T> asyncAction) where T : class
        {
            // Only one provider per data type; a second registration for the same T throws
            // ArgumentException and leaves the first in place.
            if (_registeredActions.ContainsKey(typeof(T)))
            {
                throw new ArgumentException($"Action of type {typeof(T).Name} alreadey registered");
            }

            // Providers present when Synchronize runs are asked for actions from the merged logs;
            // a stored action whose type has no provider makes the dictionary lookup in
            // getWrapperForAction throw during execution.
            _registeredActions.Add(typeof(T), new AsyncActionWrapper(asyncAction));
        }
        
        /// <summary>
        /// This method returns true when there are changes that are not yet synchronized with the server.
        /// </summary>
        public bool HasUnsynchronizedChanges()
        {
            // A pending server change reported by CheckForServerChanges decides the answer without
            // touching the database.
            if (_hasChangesOnServer)
            {
                return true;
            }
            var numberOfUnsyncedLogs = 0L;
            var numberOfAsyncActions = 0L;
            using (var command = _databseConnection.CreateCommand())
            {
                // When SynchronizationLog is empty, the subquery is NULL and every log counts.
                command.CommandText = @"SELECT COUNT(*) FROM Log WHERE OrderNumber > IFNULL((
                    SELECT l.OrderNumber
                    FROM SynchronizationLog sl
                    INNER JOIN Log l ON l.Id = sl.LocalLogId
                    ORDER BY sl.Id DESC LIMIT 1
                ), 0)";
                // COUNT(*) comes back as a 64-bit integer, hence the long cast. Example: the
                // newest SynchronizationLog row by Id points at a local log with OrderNumber 40
                // and Log holds rows up to 43, so the count is 3.
                numberOfUnsyncedLogs = (long)command.ExecuteScalar();

                command.CommandText = @"SELECT COUNT(*) FROM AsyncAction";
                // Every stored async action counts, including ones that used up their retries in
                // an earlier run, because only successful actions are deleted.
                numberOfAsyncActions = (long)command.ExecuteScalar();
            }
            
            if (numberOfUnsyncedLogs > 0)
            {
                return true;
            }

            if (numberOfAsyncActions > 0)
            {
                return true;
            }
            return false;

        }
        /// <summary>
        /// This method checks if there are changes on the server using the last server Log of the last synchronization
        /// </summary>
        public void CheckForServerChanges()
        {
            // The current server log id is captured before the asynchronous call so the callback
            // can tell whether a synchronization finished in the meantime.
            var lastLogId = GetServerLogId();
            _serverConector.HasChangesOnServer(lastLogId, (hasChanges) =>
            {
                // The answer is ignored when the connection has been closed or the latest
                // SynchronizationLog row now has a different server log id, since it then
                // describes an older state.
                if (_databseConnection.State == System.Data.ConnectionState.Open && lastLogId == GetServerLogId())
                {
                    // NewChanges(Server) fires only on the false-to-true transition; further
                    // checks with changes do not raise it again until a completed synchronization
                    // resets the flag.
                    if (hasChanges && !_hasChangesOnServer)
                    {
                        _hasChangesOnServer = true;
                        raiseNewChanges(ChangesSource.Server);
                    }
                }
            });
        }

        /// <summary>
        /// Removing every row makes the next Synchronize behave like a first run: Guid.Empty is
        /// sent as the last server log id, the whole Log table is copied to OutgoingLog, and
        /// HasUnsynchronizedChanges counts every log.
        /// </summary>
        public void ClearSynchronizationLogs()
        {
            using (var command = _databseConnection.CreateCommand())
            {
                command.CommandText = @"DELETE FROM SynchronizationLog";
                command.ExecuteNonQuery();
            }
        }
        
        /// <summary>
        /// When Synccronization fails for whatever reason. SynchronizationInProgres should be set to false in order to retry.
        /// </summary>
        public void Synchronize(Action<SynchronizationCompletedResults> onCompleted, Action<SynchronizationStep, object> onFail, Action<SynchronizationStep, object> onProgress = null, bool forceReset = false)
        {
            // A call while a synchronization is in progress does nothing. The flag is reset only
            // by synchronizationFinished.
            if (SynchronizationInProgress)
            {
                return;
            }
            // Set before any database work; each of the four error handlers below calls
            // synchronizationFinished to clear it again.
            SynchronizationInProgress = true;
            _progressDuringSynchronization = onProgress;
            // The working tables hold only the current run's data; they are emptied here, outside
            // any transaction, and left filled after the run.
            clearAllLogTables();
            // The previous run is picked by StartedAt, the server time stored for it, while
            // GetServerLogId and HasUnsynchronizedChanges pick the latest row by Id.
            var lastSynchronizationLog = querySynchronizationLog("SELECT * FROM SynchronizationLog ORDER BY StartedAt DESC LIMIT 1").FirstOrDefault();
            var lastServerLogId = lastSynchronizationLog == null ? Guid.Empty : lastSynchronizationLog.ServerLogId;
            var lastSynchronizationLocalLogId = lastSynchronizationLog == null ? Guid.Empty : lastSynchronizationLog.LocalLogId;
            // forceReset only drops the server starting point here; updateOutgoingLogTable also
            // receives it and then copies the whole Log table.
            if (forceReset)
            {
                lastServerLogId = Guid.Empty;
            }

            synchronizationStateChanged(SynchronizationStep.GettingLogsFromServer, null);
            // The IncomingLog repository has no transaction; the rest of the run continues in the
            // success callback, which reads IncomingLog afterwards, or in the error callback at
            // the end.
            _serverConector.GetLogs(lastServerLogId, getLogRepository("IncomingLog"), (getLogsResponse) =>
            {

                synchronizationStateChanged(SynchronizationStep.GetLogsSuccesfull, new GetLogsSuccesfullProgressReport { NumberOfLogsFromServer = -1 });
                // Read before merging; its Id later becomes the server log id to resume from.
                var lastIncomingLog = _databseConnection.QueryLog("SELECT * FROM IncomingLog ORDER BY OrderNumber DESC LIMIT 1", _jsonSerializer).FirstOrDefault();
                // StartedAt uses the server's time, so the next run's date clamping in
                // updateLogTimes is measured against server time.
                var newSyncLog = new SynchronizationLog
                {
                    ForceReset = forceReset,
                    StartedAt = getLogsResponse.ServerTime
                };

                //Merge all logs.
                using (var tr = _databseConnection.BeginTransaction())
                {
                    using (var command = _databseConnection.CreateCommand())
                    {
                        command.Transaction = tr;
                        // All merge steps share one transaction: if any throws, nothing is
                        // committed and OutgoingLog and the merged tables keep their pre-merge
                        // contents.
                        try {
                            // Local logs created since the previous run get their CreationDate
                            // clamped between that run's start and the current server time.
                            updateLogTimes(command, lastSynchronizationLocalLogId, lastSynchronizationLog == null ? new DateTime(200, 1, 1) : lastSynchronizationLog.StartedAt, getLogsResponse.ServerTime);
                            updateOutgoingLogTable(command, lastSynchronizationLocalLogId, forceReset);
                            // ILogMerge reads OutgoingLog and IncomingLog and writes
                            // MergedOutgoingLog and MergedIncomingLog, all through repositories
                            // bound to this transaction.
                            _logMerge.Merge(command, getLogRepository("OutgoingLog", tr), getLogRepository("IncomingLog", tr),
                                            getLogRepository("MergedOutgoingLog", tr), getLogRepository("MergedIncomingLog", tr));
                            // New Ids avoid primary-key clashes when merged rows are later copied
                            // into Log.
                            assignNewIdsToLogs(command, "MergedIncomingLog");
                            assignNewIdsToLogs(command, "MergedOutgoingLog");
                            tr.Commit();
                        }
                        catch (Exception ex)
                        {
                            synchronizationStateChanged(SynchronizationStep.MergedLogsError, ex);
                            synchronizationFinished();
                            onFail?.Invoke(SynchronizationStep.MergedLogsError, ex);
                            // Returning from the callback ends the run; the flag was cleared just
                            // before onFail, so the handler can start another Synchronize.
                            return;
                        }
                           
                    }
                }
                synchronizationStateChanged(SynchronizationStep.MergedLogs, null);
                synchronizationStateChanged(SynchronizationStep.InsertingLogs, null);
                using (var tr = _databseConnection.BeginTransaction())
                {
                    try
                    {
                        // Applying incoming changes, logs written by migrations and incoming async
                        // actions are committed together or not at all.
                        applyLogs("MergedIncomingLog", tr);
                        // Runs after applyLogs, so migration scripts see the server data just
                        // applied.
                        runMigrationScriptsOnNewData(tr);
                        // Incoming async actions are derived from the merged incoming logs inside
                        // this transaction, so they are stored only if the applied changes commit.
                        insertAsyncActions(getIncomingAsyncActionsFromLogs("MergedIncomingLog", tr), tr);
                        tr.Commit();
                        synchronizationStateChanged(SynchronizationStep.InsertingLogsSuccesfull, null);
                    }
                    catch (Exception ex)
                    {
                        synchronizationStateChanged(SynchronizationStep.InsertingLogsWithError, ex);
                        synchronizationFinished();
                        onFail?.Invoke(SynchronizationStep.InsertingLogsWithError, ex);
                        return;
                    }
                    
                }


                // Server log id to resume from: the previous run's value, replaced by the newest
                // log downloaded in this run when there is one.
                var lastMergedId = Guid.Empty;
                if (lastSynchronizationLog != null)
                    lastMergedId = lastSynchronizationLog.ServerLogId;
                if (lastIncomingLog != null)
                    lastMergedId = lastIncomingLog.Id;
                
                // Non-null when the merge left local changes, including logs written by migration
                // scripts, that go to the server.
                var lastOutgoingMergedLog = _databseConnection.QueryLog("SELECT * FROM MergedOutgoingLog ORDER BY OrderNumber DESC LIMIT 1", _jsonSerializer).FirstOrDefault();
                if (lastOutgoingMergedLog == null)
                {
                    //no new changes were merged. Just update the syncrinchronization log.
                    
                    using (var tr = _databseConnection.BeginTransaction())
                    {
                        // Nothing to upload, so the next download resumes after the newest server
                        // log seen.
                        newSyncLog.ServerLogId = lastMergedId;
                        updateSynchronizationLogAndInsert(newSyncLog, tr);
                        tr.Commit();
                    }
                    
                    
                    // Async actions run even when nothing was uploaded; this call ends the run.
                    executeAsyncActions(onCompleted);
                }
                else
                {
                    synchronizationStateChanged(SynchronizationStep.UploadingLogsToServer, null);
                    Action onSucessCallback = () =>
                    {
                        synchronizationStateChanged(SynchronizationStep.LogsUploadedSuccesfully, null);
                        if (lastOutgoingMergedLog == null && lastSynchronizationLog != null)
                        {
                            newSyncLog.ServerLogId = lastSynchronizationLog.ServerLogId;
                        }
                        else if (lastOutgoingMergedLog == null && lastSynchronizationLog == null)
                        {
                            newSyncLog.ServerLogId = Guid.Empty;
                        }
                        else
                        {
                            // The resume point becomes the Id of the last log in
                            // MergedOutgoingLog, the newest one just uploaded.
                            newSyncLog.ServerLogId = lastOutgoingMergedLog.Id;
                        }
                        using (var tr = _databseConnection.BeginTransaction())
                        {
                            updateSynchronizationLogAndInsert(newSyncLog, tr);
                            // Outgoing async actions are derived only after the upload succeeded
                            // and are stored in the same transaction as the new SynchronizationLog
                            // row.
                            insertAsyncActions(getOutgoingAsyncActionsFromLogs("MergedOutgoingLog", tr), tr);
                            tr.Commit();
                        }
                        
                        executeAsyncActions(onCompleted);
                    };
                    Action<UploadLogsError, string> onFaultCallback = (errorType, error) =>
                    {
                        synchronizationStateChanged(SynchronizationStep.LogsUploadedWithError, new LogsUploadedWithErrorProgressReport { ErrorType = errorType, ErrorMessage = error });
                        synchronizationFinished();
                        onFail?.Invoke(SynchronizationStep.LogsUploadedWithError, new LogsUploadedWithErrorProgressReport { ErrorType = errorType, ErrorMessage = error });
                    };
                    // lastMergedId, the newest server log this run merged against, is passed along
                    // with the merged outgoing logs; the repository has no transaction.
                    _serverConector.UploadLogs(lastMergedId, getLogRepository("MergedOutgoingLog"), onSucessCallback, onFaultCallback);
                }
            }, (erorr, errorMessage) =>
            {
                // A download failure skips all local work; only the working tables were cleared.
                synchronizationStateChanged(SynchronizationStep.GetLogsWithErrors, new GetLogsWithErrorsProgressReport { ErrorType = erorr, ErrorMessage = errorMessage });
                synchronizationFinished();
                onFail?.Invoke(SynchronizationStep.GetLogsWithErrors, new GetLogsWithErrorsProgressReport { ErrorType = erorr, ErrorMessage = errorMessage });
            });
        }
        

        private void executeAsyncActions(Action<SynchronizationCompletedResults> onCompleted)
        {

            // Rows come in ascending Id order and are reversed, so the list's last element is the
            // oldest action; taking and removing from the end runs actions oldest first. Each
            // starts with _maxNumberOfAsyncActionRetries retries.
            var actionsToExecute = readAllAsyncActions().AsEnumerable().Reverse().Select(x => new AsyncActionMetadata { AsyncAction = x, RetriesLeft = _maxNumberOfAsyncActionRetries }).ToList();
            // action always refers to the list's last element, the one currently executing.
            var action = actionsToExecute.LastOrDefault();
            var numberofActionsToExecute = actionsToExecute.Count;
            var hasErrosDuringExecution = false;
            if(action != null)
            {
                var actionWrapper = getWrapperForAction(action.AsyncAction);
                // Reports the total once, before the first action starts.
                synchronizationStateChanged(SynchronizationStep.ExecutingAsyncActions, 
                    new ExecutingAsyncActionsProgressReport { 
                        NumberOfActionsToExecute = numberofActionsToExecute
                    });
                
                // Declared before assignment so the lambda can pass itself to the next
                // ExecuteAction call, chaining one action after another through callbacks.
                Action<AsyncActionResult, object> afterExecuteAsyncAction = null;

                afterExecuteAsyncAction = (result, additionalData) =>
                {
                    // Executing counts actions already removed from the list. Example: with 3
                    // actions, the finished report for the first action shows 0, and the started
                    // report for the second shows 1.
                    var finishedAsyncActionProgressReport = new FinishedAsyncActionProgressReport
                    {
                        Result = result,
                        AdditionalData = additionalData,
                        ToExecute = numberofActionsToExecute,
                        Executing = (numberofActionsToExecute - actionsToExecute.Count),
                        AsyncActionParameters = action.AsyncAction.Data
                    };
                    if(result == AsyncActionResult.Succes)
                    {
                        // Only successful actions are deleted from the AsyncAction table, each
                        // right after it finishes.
                        removeAction(action.AsyncAction);
                        synchronizationStateChanged(SynchronizationStep.AsyncActionExecutedSuccesfully,
                            finishedAsyncActionProgressReport);

                        actionsToExecute.RemoveAt(actionsToExecute.Count - 1);
                        action = actionsToExecute.LastOrDefault();
                    }
                    else if(actionsToExecute.Last().RetriesLeft == 0)
                    {
                        // Retries are used up: the action leaves the in-memory list but its row
                        // stays in AsyncAction, so a later synchronization reads it again, and
                        // this run's result becomes WithErrors.
                        hasErrosDuringExecution = true;
                        
                        synchronizationStateChanged(SynchronizationStep.AsyncActionExecutedWithError, finishedAsyncActionProgressReport);
                        actionsToExecute.RemoveAt(actionsToExecute.Count - 1);
                        action = actionsToExecute.LastOrDefault();
                    }
                    else
                    {
                        // Retry trace with 2 retries: failures take 2 to 1, then 1 to 0, and the
                        // third failure is reported as an error. The same action is started again
                        // below.
                        actionsToExecute.Last().RetriesLeft--;
                    }


                    if (action != null)
                    {
                        var report = new StartedAsyncActionProgressReport
                        {
                            ToExecute = numberofActionsToExecute,
                            Executing = (numberofActionsToExecute - actionsToExecute.Count),
                            AsyncActionParameters = action.AsyncAction.Data
                        };
                        synchronizationStateChanged(SynchronizationStep.AsyncActionStarted, report);

                        actionWrapper = getWrapperForAction(action.AsyncAction);
                        // The wrapper is looked up per action because consecutive actions may
                        // belong to different providers.
                        actionWrapper.ExecuteAction(action.AsyncAction.Data, afterExecuteAsyncAction);
                    }
                    else
                    {
                        // Every action has been tried; the run ends here.
                        synchronizationStateChanged(SynchronizationStep.SynchronizationCompleted, null);
                        var synchronizationResult = SynchronizationCompletedResults.Succesfull;
                        if (hasErrosDuringExecution)
                        {
                            synchronizationResult = SynchronizationCompletedResults.WithErrors;
                        }
                        // The flag is cleared before onCompleted and the SynchronizationCompleted
                        // event, so their handlers may start a new synchronization.
                        synchronizationFinished();
                        onCompleted?.Invoke(synchronizationResult);
                        _hasChangesOnServer = false;
                        raiseSynchronizationCompleted(synchronizationResult);
                    }
                };
                
                // Starts the chain with the oldest action; completion is reported only from the
                // callback.
                actionWrapper.ExecuteAction(action.AsyncAction.Data, afterExecuteAsyncAction);

            }
            else
            {
                // With no stored actions the run completes at once as successful.
                synchronizationFinished();
                onCompleted?.Invoke(SynchronizationCompletedResults.Succesfull);
                _hasChangesOnServer = false;
                raiseSynchronizationCompleted(SynchronizationCompletedResults.Succesfull);
            }
        }

        /// <summary>
        /// Shared end of every run that reaches an error handler or finishes its async actions.
        /// </summary>
        private void synchronizationFinished()
        {
            SynchronizationInProgress = false;
            _progressDuringSynchronization = null;
        }

        private void synchronizationStateChanged(SynchronizationStep step, object data)
        {
            _progressDuringSynchronization?.Invoke(step, data);
        }

        /// <summary>
        /// Replays each stored log onto the entity tables inside tr and records it again through
        /// command.Log, so applied server changes also become rows of the local Log table.
        /// </summary>
        private void applyLogs(string logTableName, SqliteTransaction tr)
        {
            var orderNumber = 0L;

            using (var command = _databseConnection.CreateCommand())
            {
                command.Transaction = tr;
                while (true)
                {
                    // Keyset paging: the OrderNumber of the last row of each batch becomes the
                    // lower bound of the next query, and an empty batch ends the loop.
                    var logs = command.QueryLog("SELECT  * FROM " + logTableName + " WHERE OrderNumber > @OrderNumber LIMIT @MaxRecords", _jsonSerializer,
                        new { OrderNumber = orderNumber, MaxRecords = maxNumberOfLogsInMemory });

                    if (logs.Count == 0)
                        break;
                    foreach (var log in logs)
                    {
                        // The log's Type chooses the entity operation; EntityType tells the ORM
                        // which type the serialized Data is handled as.
                        if (log.Type == LogType.Insert)
                            command.Insert(log.Data, log.EntityType);
                        if (log.Type == LogType.Update)
                            command.Update(log.Data, log.EntityType);
                        if (log.Type == LogType.Delete)
                            command.Delete(log.Data, log.EntityType);

                        command.Log(log.Data, log.Type, log.EntityType, _jsonSerializer);
                    }
                    orderNumber = logs.Last().OrderNumber;
                }
            }
        }

        private void runMigrationScriptsOnNewData(SqliteTransaction tr)
        {
            using (var command = _databseConnection.CreateCommand())
            {
                command.Transaction = tr;
                // Newest local OrderNumber after applyLogs, or 0 when Log is empty; logs above it
                // can only come from the migration scripts run next.
                var lastLocalLogOrderNumber = command.QueryLog("SELECT * FROM Log ORDER BY OrderNumber DESC LIMIT 1", _jsonSerializer).FirstOrDefault()?.OrderNumber ?? 0L;
                var migrationScriptsToRun = _dataMigrator.MigrationScripts.Where(x =>
                {
                    // Only scripts whose own class carries
                    // RunMigrationScriptOnSynchronizationAttribute run here; with inherit set to
                    // false, an attribute on a base class does not count.
                    return x.MigrationScript.GetType().IsDefined(typeof(RunMigrationScriptOnSynchronizationAttribute), false);
                });
                _dataMigrator.RunMigrationScripts(migrationScriptsToRun, tr);

                // Copies the logs written by those scripts into MergedOutgoingLog, so they are
                // uploaded with this run's local changes.
                command.CommandText = @"
                                INSERT INTO MergedOutgoingLog 
                                SELECT *
                                FROM Log
                                WHERE OrderNumber > @lastLocalLogOrderNumber
                                ORDER BY OrderNumber
                            ";
                command.Parameters.Add(new SqliteParameter("@lastLocalLogOrderNumber", lastLocalLogOrderNumber));
                command.ExecuteNonQuery();
                command.Parameters.Clear();
            }
        }

        private void updateSynchronizationLogAndInsert(SynchronizationLog newSyncLog, SqliteTransaction tr)
        {
            using (var command = _databseConnection.CreateCommand())
            {
                command.Transaction = tr;
                // LocalLogId is the newest Log row at this moment, which includes logs written by
                // applyLogs and migrations, so the next run only sends logs created after this
                // point.
                var lastLog = command.QueryLog("SELECT * FROM Log ORDER BY OrderNumber DESC LIMIT 1", _jsonSerializer).FirstOrDefault();
                newSyncLog.LocalLogId = lastLog == null ? Guid.Empty : lastLog.Id;

                command.CommandText = "INSERT INTO SynchronizationLog (LocalLogId, ServerLogId, StartedAt, ForceReset) VALUES (@LocalLogId, @ServerLogId, @StartedAt, @ForceReset)";
                // Guid.Empty is stored as NULL; querySynchronizationLog and GetServerLogId turn
                // NULL back into Guid.Empty.
                command.Parameters.Add(new SqliteParameter("@LocalLogId", newSyncLog.LocalLogId == Guid.Empty ? DBNull.Value : (object)newSyncLog.LocalLogId.ToString()));
                command.Parameters.Add(new SqliteParameter("@ServerLogId", newSyncLog.ServerLogId == Guid.Empty ? DBNull.Value : (object)newSyncLog.ServerLogId.ToString()));
                command.Parameters.Add(new SqliteParameter("@StartedAt", newSyncLog.StartedAt));
                command.Parameters.Add(new SqliteParameter("@ForceReset", newSyncLog.ForceReset));
                command.ExecuteNonQuery();
                command.Parameters.Clear();
            }
        }

        /// <summary>
        /// Maps columns by name to SynchronizationLog properties; unknown columns are ignored and
        /// missing ones keep their default values. The command has no transaction set.
        /// </summary>
        private List<SynchronizationLog> querySynchronizationLog(string query)
        {
            var result = new List<SynchronizationLog>();
            using (var command = _databseConnection.CreateCommand())
            {
                command.CommandText = query;
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var log = new SynchronizationLog();

                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            var fieldName = reader.GetName(i);
                            if (fieldName == nameof(SynchronizationLog.Id))
                                log.Id = reader.GetInt64(i);
                            if (fieldName == nameof(SynchronizationLog.ServerLogId))
                                if (reader.IsDBNull(i))
                                    log.ServerLogId = Guid.Empty;
                                else
                                    log.ServerLogId = new Guid(reader.GetString(i));
                            if (fieldName == nameof(SynchronizationLog.LocalLogId))
                                if (reader.IsDBNull(i))
                                    log.LocalLogId = Guid.Empty;
                                else
                                    log.LocalLogId = new Guid(reader.GetString(i));
                            if (fieldName == nameof(SynchronizationLog.StartedAt))
                                log.StartedAt = reader.GetDateTime(i);
                            if (fieldName == nameof(SynchronizationLog.ForceReset))
                                log.ForceReset = reader.GetBoolean(i);
                        }
                        result.Add(log);
                    }
                }
            }
            return result;
        }
        
        private void insertAsyncActions(List<AsyncAction> actions, SqliteTransaction tr)
        {
            using (var command = _databseConnection.CreateCommand())
            {
                command.Transaction = tr;
                // The trailing SELECT returns the rowid of the row just inserted, which becomes
                // the action's Id.
                command.CommandText = "INSERT INTO AsyncAction (ActionType, Data) VALUES(@ActionType, @Data); SELECT last_insert_rowid();";
                foreach (var action in actions)
                {
                    // The runtime type's full name is stored so readAllAsyncActions can resolve
                    // the type when reading the row back.
                    command.Parameters.Add(new SqliteParameter("@ActionType", action.Data.GetType().FullName));
                    command.Parameters.Add(new SqliteParameter("@Data", _jsonSerializer.Serialize(action.Data)));
                    action.Id = (long)command.ExecuteScalar();
                    // Parameters are cleared for each action because the same command is reused.
                    command.Parameters.Clear();
                }
            }
        }


        private List<AsyncAction> readAllAsyncActions()
        {
            var result = new List<AsyncAction>();
            using (var command = _databseConnection.CreateCommand())
            {
                command.CommandText = "SELECT Id, ActionType, Data FROM AsyncAction ORDER BY Id";
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var action = new AsyncAction();
                        action.Id = reader.GetInt64(0);
                        action.ActionType = LogHelper.GetEntityTypeFromString(reader.GetString(1));
                        // Data is deserialized into the resolved ActionType, which is also the key
                        // getWrapperForAction uses.
                        action.Data = JsonConvert.DeserializeObject(reader.GetString(2), action.ActionType);
                        result.Add(action);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Runs without a transaction, so each successful action is deleted as soon as it finishes,
        /// independent of the rest of the chain.
        /// </summary>
        private void removeAction(AsyncAction action)
        {
            using (var command = _databseConnection.CreateCommand())
            {
                command.CommandText = "DELETE FROM AsyncAction WHERE Id = " + action.Id.ToString();
                command.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Example: the previous run started at 10:00 and the server time is now 12:00; a later
        /// local log dated 09:30 becomes 10:00, one dated 12:30 becomes 12:00, and one dated 11:00
        /// keeps its date.
        /// </summary>
        private void updateLogTimes(SqliteCommand command, Guid fromLogId, DateTime minDate, DateTime maxDate)
        {
            var fromOrderNumber = 0L;

            command.CommandText = @"SELECT OrderNumber FROM Log WHERE  Id = @FromLogId";
            command.Parameters.Add(new SqliteParameter("@FromLogId", fromLogId.ToString()));
            var result = command.ExecuteScalar();
            command.Parameters.Clear();
            // When no Log row has fromLogId the scalar is null and the lower bound stays 0, so
            // every log is clamped.
            if (result != null)
            {
                fromOrderNumber = (long)result;
            }

            command.CommandText = @"UPDATE Log SET CreationDate = @MinDate WHERE CreationDate < @MinDate AND OrderNumber > @OrderNumber";
            command.Parameters.Add(new SqliteParameter("@MinDate", minDate));
            command.Parameters.Add(new SqliteParameter("@OrderNumber", fromOrderNumber));
            command.ExecuteNonQuery();
            command.Parameters.Clear();

            command.CommandText = @"UPDATE Log SET CreationDate = @MaxDate WHERE CreationDate > @MaxDate AND OrderNumber > @OrderNumber";
            command.Parameters.Add(new SqliteParameter("@MaxDate", maxDate));
            command.Parameters.Add(new SqliteParameter("@OrderNumber", fromOrderNumber));
            command.ExecuteNonQuery();
            command.Parameters.Clear();
        }
        

        private void clearAllLogTables()
        {
            using (var command = _databseConnection.CreateCommand())
            {
                command.CommandText = @"
                    DELETE FROM IncomingLog;
                    DELETE FROM OutgoingLog;
                    DELETE FROM MergedIncomingLog;
                    DELETE FROM MergedOutgoingLog;
                ";
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs on the merge command and transaction. With no previous local log or with forceReset
        /// the whole Log table is copied; otherwise only rows with a higher OrderNumber than the
        /// previous run's last local log.
        /// </summary>
        private void updateOutgoingLogTable(SqliteCommand command, Guid fromLogId, bool forceReset)
        {
            //first copy all logs after last synchronization to OutgoingLog
            if (fromLogId == Guid.Empty || forceReset)
            {
                command.CommandText = @"INSERT INTO OutgoingLog SELECT * FROM Log ORDER BY OrderNumber";
            }
            else
            {
                command.CommandText = @"INSERT INTO OutgoingLog SELECT * FROM Log WHERE OrderNumber > (SELECT OrderNumber FROM Log WHERE  Id = '" + fromLogId.ToString() + "' ) ORDER BY OrderNumber";
            }
            command.ExecuteNonQuery();
            command.Parameters.Clear();
        }


        /// <summary>
        /// Returns the ServerLogId of the SynchronizationLog row with the highest Id, or Guid.Empty
        /// when there is no row or the column is NULL.
        /// </summary>
        private Guid GetServerLogId()
        {
            string serverLogId = null;
            using (var command = _databseConnection.CreateCommand())
            {
                command.CommandText = "SELECT ServerLogId FROM SynchronizationLog ORDER BY Id DESC LIMIT 1;";

                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read() && reader.HasRows && !reader.IsDBNull(0))
                    {
                        serverLogId = reader.GetString(0);
                    }
                }
            }
            if (serverLogId == null)
                return Guid.Empty;
            else
                return new Guid(serverLogId);
        }

        /// <summary>
        /// When log are merged the lognumber are reused. This is does not gives a problem in merging, because it is done in memmory. 
        /// It does create a problem when copied to the log table, because sqlite tries to created multiple rows with the same primary key.
        /// </summary>
        private void assignNewIdsToLogs(SqliteCommand command, string logTableName)
        {
            // All OrderNumbers are read first and the reader is closed before the same command is
            // reused for the updates.
            var orderNumbers = new List<long>();
            command.CommandText = "SELECT OrderNumber FROM " + logTableName;
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    orderNumbers.Add(reader.GetInt64(0));
                }
            }
            command.Parameters.Clear();
            // Each row is addressed by its OrderNumber and gets a fresh random GUID as its Id.
            command.CommandText = "UPDATE " + logTableName + " SET Id = @Id WHERE OrderNumber = @OrderNumber";
            foreach (var number in orderNumbers)
            {
                command.Parameters.Add(new SqliteParameter("@OrderNumber", number));
                command.Parameters.Add(new SqliteParameter("@Id", Guid.NewGuid().ToString()));
                command.ExecuteNonQuery();
                command.Parameters.Clear();

            }
        }

        /// <summary>
        /// Each registered provider inspects the merged incoming table within tr; every object it
        /// returns becomes an AsyncAction typed by the object's runtime type. Ids are assigned
        /// later by insertAsyncActions.
        /// </summary>
        private List<AsyncAction> getIncomingAsyncActionsFromLogs(string incomingLogTable, SqliteTransaction tr)
        {
            var newActions = new List<AsyncAction>();
            foreach (var actionWrapper in _registeredActions.Values)
            {
                newActions.AddRange(actionWrapper.ProcessIncomingLogs(getLogRepository(incomingLogTable, tr)).Select(x => new AsyncAction { ActionType = x.GetType(), Data = x }));
            }
            return newActions;
        }

        /// <summary>
        /// Same as the incoming variant, but providers are given the merged outgoing table; it is
        /// called only after a successful upload.
        /// </summary>
        private List<AsyncAction> getOutgoingAsyncActionsFromLogs(string outgoingLogTable, SqliteTransaction tr)
        {
            var newActions = new List<AsyncAction>();
            foreach (var actionWrapper in _registeredActions.Values)
            {
                newActions.AddRange(actionWrapper.ProcessOutgoingLogs(getLogRepository(outgoingLogTable, tr)).Select(x => new AsyncAction { ActionType = x.GetType(), Data = x }));
            }
            return newActions;
        }
        
        private AsyncActionWrapper getWrapperForAction(AsyncAction action)
        {
            // Throws KeyNotFoundException when no provider was registered for the stored action's
            // type.
            return _registeredActions[action.ActionType];
        }
        
        /// <summary>
        /// Without a transaction the repository works directly on the connection, as for the
        /// connector's download and upload.
        /// </summary>
        private LogRepository getLogRepository(string logTableName, SqliteTransaction transaction = null)
        {
            return new LogRepository(_databseConnection, transaction, _jsonSerializer, logTableName);
        }
        
        private void raiseNewChanges(ChangesSource changesSource)
        {
            NewChanges?.Invoke(changesSource);
        }

        private void raiseSynchronizationCompleted(SynchronizationCompletedResults results)
        {
            SynchronizationCompleted?.Invoke(results);
        }

        /// <summary>
        /// Pairs a stored action with its remaining retries while executeAsyncActions runs; it
        /// exists only in memory.
        /// </summary>
        private class AsyncActionMetadata
        {
            public AsyncAction AsyncAction { get; set; }
            public int RetriesLeft { get; set; }
        }
    }
}

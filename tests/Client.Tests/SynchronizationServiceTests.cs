/*
 * Exercises SynchronizationService end to end: each simulated device is a SynchronizationService
 * over its own in-memory SQLite database, and all of a test's devices share one
 * MemoryServerConnector that answers every request synchronously. Writes are logged locally,
 * uploaded on synchronization and pulled by other devices from the server's ordered log list. The
 * connector's flags inject failures or hold a request mid-flight, and RecordingProvider counts the
 * async actions run after a synchronization. xUnit builds a new class instance per test, so each
 * test starts with an empty server.
 */
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using SqliteExtensions.DataMigration;
using SqliteExtensions.Logging;
using SqliteExtensions.Synchronization;
using SqliteExtensions.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// Row type for the Note table; Query maps columns onto these fields by name, and the
    /// synchronization tests read "text" back to see which write won.
    /// </summary>
    public class Note
    {
        public string id;
        public string text;
    }

    /// <summary>
    /// Version 1 migration that creates the only table the tests write to; IF NOT EXISTS lets the
    /// script run again on an already migrated database.
    /// </summary>
    public class NoteSchema : IMigrationScript
    {
        public void Execute(SqliteCommand command)
        {
            command.CommandText = "CREATE TABLE IF NOT EXISTS Note (id TEXT PRIMARY KEY, text TEXT)";
            command.ExecuteNonQuery();
        }
    }

    /// <summary>The server's log store held in memory, as the backend keeps it for one user.</summary>
    public class MemoryServerConnector : IServerConnector
    {
        public List<LogEntry> Logs = new List<LogEntry>();
        public bool FailGetLogs, FailUpload, HoldGetLogs;
        public Action Held;

        /// <summary>
        /// Returns the server logs that come after the entry with the given id, or all logs when
        /// the id is Guid.Empty or not on the server. With Logs [A, B, C] and id B, SkipWhile stops
        /// at B and Skip(1) drops it, giving [C]; an unknown id makes the predicate false at once
        /// and Skip(0) keeps all three.
        /// </summary>
        private IEnumerable<LogEntry> after(Guid id) => Logs.SkipWhile(x => id != Guid.Empty && Logs.Any(l => l.Id == id) && x.Id != id).Skip(id == Guid.Empty || !Logs.Any(l => l.Id == id) ? 0 : 1);

        /// <summary>
        /// Answers synchronously, so CheckForServerChanges has its result before it returns.
        /// </summary>
        public void HasChangesOnServer(Guid lastServerLogId, Action<bool> onResult) => onResult(after(lastServerLogId).Any());

        /// <summary>
        /// Copies the logs after lastServerLogId into incomingLogs as new LogEntry objects with the
        /// same fields, then reports success with the current UTC time.
        /// </summary>
        public void GetLogs(Guid lastServerLogId, LogRepository incomingLogs, Action<GetLogsResponse> onSuccess, Action<GetLogsError, string> onFail)
        {
            // Fails at once, before anything is added to incomingLogs.
            if (FailGetLogs) { onFail(GetLogsError.ConnectionFailed, "offline"); return; }
            // Holds the request once: the flag is cleared and the whole call is stored in Held, so
            // the caller's synchronization stays open until a test invokes Held, which then runs
            // the normal path.
            if (HoldGetLogs) { HoldGetLogs = false; Held = () => GetLogs(lastServerLogId, incomingLogs, onSuccess, onFail); return; }
            foreach (var log in after(lastServerLogId)) incomingLogs.Add(new LogEntry { Id = log.Id, Type = log.Type, EntityType = log.EntityType, Data = log.Data, CreationDate = log.CreationDate });
            onSuccess(new GetLogsResponse { ServerTime = DateTime.UtcNow });
        }

        public void UploadLogs(Guid lastServerLogId, LogRepository logsToUpload, Action onSuccess, Action<UploadLogsError, string> onFail)
        {
            if (FailUpload) { onFail(UploadLogsError.ServerError, "refused"); return; }
            // An upload is accepted only if the client has already seen the server's newest log.
            // An empty server accepts any id; otherwise a client that has not pulled the latest
            // logs gets OutOfDate.
            if (Logs.Count > 0 && Logs.Last().Id != lastServerLogId) { onFail(UploadLogsError.OutOfDate, "out of date"); return; }
            // Appends in the order the client's repository returns them, which is the order
            // after() later replays to other devices.
            Logs.AddRange(logsToUpload.GetAll());
            onSuccess();
        }
    }

    public class Serializer : IJsonSerializer
    {
        /// <summary>
        /// Json.NET conversion, used by the service to store entities as log data and to turn them
        /// back into typed objects.
        /// </summary>
        public string Serialize(object entity) => JsonConvert.SerializeObject(entity);
        public object Deserialize(string serializedEntity, Type type) => JsonConvert.DeserializeObject(serializedEntity, type);
    }

    /// <summary>
    /// Async-action provider that records every note it runs and fails the first FailuresLeft
    /// calls.
    /// </summary>
    public class RecordingProvider : IAsyncActionProvider<Note>
    {
        public int FailuresLeft;
        public List<string> Executed = new List<string>();
        /// <summary>
        /// Queues one action per incoming Insert log. The cast assumes the service has already
        /// turned Data back into a Note.
        /// </summary>
        public IEnumerable<Note> ProcessIncomingLogs(LogRepository logs) => logs.GetAll().Where(x => x.Type == LogType.Insert).Select(x => (Note)x.Data);
        /// <summary>
        /// Outgoing logs never queue actions, so only changes pulled from the server trigger them.
        /// </summary>
        public IEnumerable<Note> ProcessOutgoingLogs(LogRepository logs) => Enumerable.Empty<Note>();
        public void ExecuteAction(Note data, Action<AsyncActionResult, object> onFinished)
        {
            Executed.Add(data.text);
            // Post-decrement: with FailuresLeft = 1 the first call sees 1 and fails, the second
            // sees 0 and succeeds.
            onFinished(FailuresLeft-- > 0 ? AsyncActionResult.Failed : AsyncActionResult.Succes, null);
        }
    }

    public class SynchronizationServiceTests
    {
        private readonly MemoryServerConnector _server = new MemoryServerConnector();

        private SynchronizationService device()
        {
            // Each ":memory:" connection is its own empty database, which keeps two devices in one
            // test apart; it has to stay open, because closing it discards the data.
            var connection = new SqliteConnection("Data Source=:memory:");
            connection.Open();
            var migrator = new DataMigrator(new[] { new MigrationScriptInfo { Version = 1, MigrationScript = new NoteSchema() } });
            // The schema is migrated before the service is built, and the same migrator is handed
            // to the service.
            migrator.Migrate(connection);
            return new SynchronizationService(connection, _server, new Serializer(), migrator);
        }

        /// <summary>
        /// Runs one synchronization and returns its result, or null when no completion callback
        /// came back before Synchronize returned. Any failure callback throws, naming the step and
        /// the serialized error.
        /// </summary>
        private static SynchronizationCompletedResults? sync(SynchronizationService service, bool forceReset = false)
        {
            SynchronizationCompletedResults? result = null;
            service.Synchronize(x => result = x, (step, error) => throw new Exception(step + " " + JsonConvert.SerializeObject(error)), null, forceReset);
            return result;
        }

        /// <summary>
        /// Yields null when the row does not exist, which is how the tests check for deletions.
        /// </summary>
        private static string text(SynchronizationService service, string id) => service.Query<Note>("SELECT * FROM Note WHERE id = @id", new { id }).SingleOrDefault()?.text;

        [Fact]
        public void LocalWriteIsStoredLoggedAndRaisesNewChanges()
        {
            var service = device();
            var changes = new List<ChangesSource>();
            service.NewChanges += changes.Add;
            service.Insert(new Note { id = "a", text = "one" });
            service.Update(new Note { id = "a", text = "two" });
            Assert.Equal("two", text(service, "a"));
            // Each write adds one Log row; the column alias only lets Query<Note> map the rows so
            // they can be counted.
            Assert.Equal(2, service.Query<Note>("SELECT Data AS text FROM Log").Count);
            Assert.Equal(new[] { ChangesSource.Local, ChangesSource.Local }, changes);
        }

        [Fact]
        public void WritesInATransactionShareOneCommitAndRollBackWithoutIt()
        {
            var service = device();
            using (var transaction = service.BeginTransaction())
            {
                service.Insert(new Note { id = "a" });
                // Joins the transaction already open instead of opening a second one, so both
                // inserts are visible inside it and are undone together.
                service.ExecuteInTransactionIfAlreadyExists(tr => service.Insert(new Note { id = "b" }));
                Assert.Equal(2, service.Query<Note>("SELECT * FROM Note").Count);
                // Only one transaction may be open on a service at a time.
                Assert.Throws<InvalidOperationException>(() => service.BeginTransaction());
            }
            // Disposing the transaction without Commit rolls back both inserts.
            Assert.Empty(service.Query<Note>("SELECT * FROM Note"));
            using (var transaction = service.BeginTransaction())
            {
                service.InsertMany(new List<Note> { new Note { id = "a" }, new Note { id = "b" } });
                transaction.Commit();
            }
            Assert.Equal(2, service.Query<Note>("SELECT * FROM Note").Count);
        }

        [Fact]
        public void TwoDevicesConvergeThroughTheServer()
        {
            var first = device();
            var second = device();
            first.Insert(new Note { id = "a", text = "first" });
            first.Insert(new Note { id = "b", text = "gone soon" });
            first.Insert(new Note { id = "c", text = "first" });
            // The first synchronization uploads three Insert logs to the empty server.
            Assert.Equal(SynchronizationCompletedResults.Succesfull, sync(first));
            // The second device starts with no server log id, so it receives every log uploaded so
            // far.
            sync(second);
            Assert.Equal("first", text(second, "a"));

            // Both change "a" and "c": the later change wins on both devices, whichever device
            // synchronizes first. "b" is deleted on one.
            first.Update(new Note { id = "a", text = "older" });
            second.Update(new Note { id = "c", text = "older" });
            second.Update(new Note { id = "a", text = "newer" });
            first.Update(new Note { id = "c", text = "newer" });
            second.Delete(new Note { id = "b", text = "gone soon" });
            // The order of the calls above decides which change is later: "newer" is written after
            // "older" for both rows, by a different device each time. Syncing first, second, first
            // makes each device both upload its own logs and receive the other's.
            sync(first);
            sync(second);
            sync(first);
            Assert.Equal("newer", text(first, "a"));
            Assert.Equal("newer", text(second, "a"));
            Assert.Equal("newer", text(first, "c"));
            Assert.Equal("newer", text(second, "c"));
            Assert.Null(text(first, "b"));
            // After the last round the first device has both uploaded and received everything.
            Assert.False(first.HasUnsynchronizedChanges());

            // A reset asks for every server log again and leaves the data as it is.
            second.ClearSynchronizationLogs();
            // With its synchronization logs cleared and forceReset set, the device asks for the
            // server's logs from the beginning.
            sync(second, forceReset: true);
            Assert.Equal("newer", text(second, "a"));
            Assert.Null(text(second, "b"));
        }

        [Fact]
        public void FailedGetOrUploadReportsTheStepAndAllowsARetry_ButNoSecondRunWhileOneAwaitsTheServer()
        {
            var service = device();
            service.Insert(new Note { id = "a" });
            var failures = new List<SynchronizationStep>();
            _server.FailGetLogs = true;
            // GetLogs fails, so the run ends at GetLogsWithErrors and nothing is uploaded.
            service.Synchronize(x => { }, (step, error) => failures.Add(step));
            _server.FailGetLogs = false;
            _server.FailUpload = true;
            // The retry gets past GetLogs but upload is refused, reported as
            // LogsUploadedWithError.
            service.Synchronize(x => { }, (step, error) => failures.Add(step));
            Assert.Equal(new[] { SynchronizationStep.GetLogsWithErrors, SynchronizationStep.LogsUploadedWithError }, failures);
            // A failed run does not leave the service marked busy, so another run may start.
            Assert.False(service.SynchronizationInProgress);
            Assert.Empty(_server.Logs);

            _server.FailUpload = false;
            _server.HoldGetLogs = true;
            SynchronizationCompletedResults? first = null;
            // This run stops inside the held GetLogs request and stays in progress.
            service.Synchronize(x => first = x, null);
            // A second run started while the first awaits the server neither completes nor fails;
            // sync would throw on a failure, so null means it was ignored.
            Assert.Null(sync(service));
            // Resuming the held request lets the first run finish its download and upload.
            _server.Held();
            Assert.Equal(SynchronizationCompletedResults.Succesfull, first);
            // The pending insert reaches the server exactly once.
            Assert.Single(_server.Logs);
        }

        [Fact]
        public void AsyncActionsRunAfterSynchronizationRetryAndAreRemovedOnSuccess()
        {
            var first = device();
            var second = device();
            var provider = new RecordingProvider { FailuresLeft = 1 };
            second.RegisterAsyncAction(provider);
            first.Insert(new Note { id = "a", text = "file-a" });
            sync(first);
            // The second device pulls the Insert log, and the provider turns it into one action.
            Assert.Equal(SynchronizationCompletedResults.Succesfull, sync(second));
            // The action fails once and is retried in the same synchronization, so it runs twice
            // and the run still ends Succesfull.
            Assert.Equal(new[] { "file-a", "file-a" }, provider.Executed);
            // A succeeded action is removed, leaving nothing pending on the device.
            Assert.False(second.HasUnsynchronizedChanges());

            var failing = new RecordingProvider { FailuresLeft = 5 };
            var third = device();
            third.RegisterAsyncAction(failing);
            // The third device pulls the same server log. With five failures queued the action is
            // given up after three attempts and the run ends WithErrors.
            Assert.Equal(SynchronizationCompletedResults.WithErrors, sync(third));
            Assert.Equal(3, failing.Executed.Count);
        }

        [Fact]
        public void ServerChangesAreNoticedAndCountAsUnsynchronized()
        {
            var first = device();
            var second = device();
            sync(second);
            var changes = new List<ChangesSource>();
            second.NewChanges += changes.Add;
            // Nothing is on the server yet, so no event is raised and nothing counts as
            // unsynchronized.
            second.CheckForServerChanges();
            Assert.False(second.HasUnsynchronizedChanges());

            first.Insert(new Note { id = "a" });
            // A local write that has not been uploaded counts as unsynchronized.
            Assert.True(first.HasUnsynchronizedChanges());
            sync(first);
            second.CheckForServerChanges();
            // Checking twice for the same server changes raises NewChanges only once.
            second.CheckForServerChanges();
            Assert.Equal(new[] { ChangesSource.Server }, changes);
            // Logs waiting on the server count as unsynchronized even though no local write is
            // pending.
            Assert.True(second.HasUnsynchronizedChanges());
            sync(second);
            Assert.False(second.HasUnsynchronizedChanges());

            second.Insert(new Note { id = "b" });
            Assert.True(second.HasUnsynchronizedChanges());
        }
    }
}

using System;
using System.Data.SQLite;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;
using NPoco;
using Elvilia.Data.Models.Net;
using Elvilia.Helpers;
using Elvilia.Net;
using Elvilia.Net.Http;

namespace Elvilia.Data
{
    /// <summary>
    ///     This class processes jobs from the retry queue.
    /// </summary>
    public class RetryJobProcessor : BackgroundProcessor, IRetryJobProcessor
    {
        /// <summary>
        ///     The local database to grab jobs from
        /// </summary>
        private SQLite Sqlite { get; set; }
        /// <summary>
        ///     This is a function that returns an (authorized) client.
        /// </summary>
        public Func<HttpClient> CreateAuthorizedClient { get; set; }
        /// <summary>
        ///     This is a function that returns a non auth client.
        /// </summary>
        public Func<HttpClient> CreateClient { get; set; }

        /// <summary>
        /// Polled every second; each tick handles at most one job, so a backlog of N jobs drains in
        /// no less than N seconds.
        /// </summary>
        public override TimeSpan? Interval
        {
            get { return TimeSpan.FromSeconds(1); }
        }

        /// <summary>
        ///     The maximum number of retries for each job
        /// </summary>
        public int MaxNumRetry = 20;

        /// <summary>
        /// The retry table is created here, so a processor built while the database is unavailable
        /// leaves every later queue operation without a table.
        /// </summary>
        public RetryJobProcessor(SQLite sqlite)
        {
            CreateClient = () => new AppClient(authenticated: false);
            CreateAuthorizedClient = () => new AppClient(authenticated: true);
            Sqlite = sqlite;
            using (var db = Sqlite.GetDatabase())
            {
                if (db == null)
                {
                    Logger.Error("Unable to retrieve database; retry jobs will fail until " +
                                 "reinitialized with a valid DB.");
                    return;
                }

                // Runs on every construction, so the generated statement must tolerate the table
                // already existing.
                db.Execute(SQLite.GetCreateTableSql(typeof(RetryJob)));
            }
        }

        public override void Process()
        {
            try
            {
                ProcessNextJob();
            }
            catch (SQLiteException ex)
            {
                // This code is -2147467259 (0x80004005); any other SQLite error is only logged and
                // polling continues.
                if(ex.ErrorCode == -2147467259)
                {
                    Logger.Warn("Unrecoverable SQLite error; stopping retry job processing.");
                    Stop();
                }
                Logger.Error("SQLite error while processing retry job. Got SQLite error code: " + ex.ResultCode, ex);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        ///     Add a request to the retry queue.
        /// </summary>
        /// <param name="requests">Requests to represent one retry attempt.</param>
        /// <returns>True of false if it could successfully add it to the queue.</returns>
        public virtual bool AddRequest(RequestData[] requests)
        {
            try
            {
                using (var db = Sqlite.GetDatabase())
                {
                    if (db == null)
                    {
                        Logger.Error("Unable to retrieve database; cannot add request.");
                        return false;
                    }
                    using (var transaction = db.GetTransaction())
                    {
                        db.Insert(new RetryJob(requests));
                        transaction.Complete();
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error while adding retry job requests to retry queue.", ex);
                return false;
            }
        }

        /// <summary>
        ///     Clear the queue!
        /// </summary>
        public void ClearQueue()
        {
            try
            {
                using (var db = Sqlite.GetDatabase())
                {
                    if (db == null)
                    {
                        Logger.Error("Unable to retrieve database; cannot clear queue. May not even be a queue to clear.");
                        return;
                    }
                    using (var transaction = db.GetTransaction())
                    {
                        db.Execute("DELETE FROM RetryQueue");
                        transaction.Complete();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error while clearing retry job queue.", ex);
            }
        }

        /// <summary>
        ///     Process the next job in the queue.
        /// </summary>
        /// <returns>True if success, false otherwise.</returns>
        public bool ProcessNextJob()
        {
            // The job is read outside the try, so a failure here reaches Process() and no finally
            // block runs for it.
            var job = GetNextJob();
            if (job == null) return false;
            var success = false;
            var canceled = false;
            var reattempt = true;
            try
            {
                success = ProcessJob(job);
            }
            catch (AggregateException ae)
            {
                // Handle rethrows any inner exception it does not mark handled; that escapes this
                // method after the finally block has already re-enqueued the job as a counted
                // failure.
                ae.Flatten().Handle(ex =>
                {
                    // Certain, common exceptions should be silently ignored
                    if (ex is TaskCanceledException || ex is HttpRequestException)
                    {
                        Logger.Warn(ex);
                        // Canceled jobs go back to the queue even past MaxNumRetry, so a request
                        // that keeps timing out or failing to connect is retried indefinitely.
                        canceled = true;
                        return true;
                    }
                    else
                    {
                        // Don't ignore this
                        return false;
                    }
                });
            }
            catch (FormatException fe)
            {
                Logger.Error(fe);
                // Malformed job data or a failed decryption will never succeed on retry, so the
                // job is deleted instead of re-enqueued.
                reattempt = false;
            }
            catch (CryptographicException crye)
            {
                Logger.Error(crye);
                reattempt = false;
            }
            catch (SQLiteException ex)
            {
                if (ex.ErrorCode == -2147467259)
                {
                    Logger.Warn("Unrecoverable SQLite error; stopping retry job processing.");
                    Stop();
                }
                Logger.Error("SQLite error while processing retry job. Got SQLite error code: " + ex.ResultCode, ex);
                // The job is deleted below, which opens the database again even if this same error
                // made the database unusable; an exception from that delete escapes the finally
                // block.
                reattempt = false;
            }
            catch (Exception ex)
            {
                // Unexpected errors leave reattempt true, so they count as one failed attempt and
                // the job is re-enqueued.
                Logger.Error(ex);
            }
            finally
            {
                if (reattempt)
                {
                    // ProcessJob has already deleted successful jobs and jobs at the limit, so
                    // this branch only re-inserts ones still below the limit. For example, with
                    // MaxNumRetry 20, a job that has failed 19 times gets one more try at 20 and
                    // is then dropped.
                    if ((!success && job.FailedAttempts < MaxNumRetry) || canceled)
                    {
                        /*
                            If the request wasn't explicitly cancelled, it failed, so count it as an extra failed attempt.
                            If it was cancelled, it's probably because of a recoverable, nonfatal error where we don't want to
                            limit the number of attempts to resolve the problem.
                        */
                        ReenqueueJob(job, canceled ? 0 : 1);
                    }
                }
                else
                {
                    using (var db = Sqlite.GetDatabase())
                    using (var transaction = db.GetTransaction())
                    {
                        db.Delete(job);
                        transaction.Complete();
                    }
                }
            }
            return success;
        }

        /// <summary>
        ///     Gets the next job in the queue to process it.
        /// </summary>
        private RetryJob GetNextJob()
        {
            RetryJob job;
            using (var db = Sqlite.GetDatabase())
            {
                using (var transaction = db.GetTransaction())
                {
                    // With no ORDER BY this assumes SQLite returns rows in insertion order, which
                    // is what makes re-enqueueing act as "move to the back".
                    job = db.Query<RetryJob>().FirstOrDefault();
                    transaction.Complete();
                }
            }
            return job;
        }

        /// <summary>
        ///     Reenqueues it back to the end of the line
        /// </summary>
        /// <param name="job">Job to reenqueue.</param>
        private void ReenqueueJob(RetryJob job, int numFailedAttempt)
        {
            // The job is copied rather than updated so that it gets a new row id and therefore
            // sorts behind every waiting job. Salt is carried over so the encrypted JobData can
            // still be read.
            var newJob = new RetryJob
                             {
                                 JobData = job.JobData,
                                 FailedAttempts = job.FailedAttempts + numFailedAttempt,
                                 Salt = job.Salt
                             };
            using (var db = Sqlite.GetDatabase())
            using (var transaction  = db.GetTransaction())
            {
                // The insert and delete share one transaction, so the job is never duplicated or
                // lost between the two.
                db.Insert(newJob);
                db.Delete(job);
                transaction.Complete();
            }
        }

        /// <summary>
        ///     This attempts to process the job, and removes it from the database if it either reached
        ///     the max limit or has successfully processed it.
        /// </summary>
        /// <param name="job">The job to process</param>
        /// <returns>True if it successfully processed the job, otherwise false.</returns>
        private bool ProcessJob(RetryJob job)
        {
            var success = AttemptJob(job);

            // FailedAttempts is the value from before this attempt, so at the limit the job gets
            // one last try and is deleted even if that try fails.
            if (success || (job.FailedAttempts >= MaxNumRetry))
            {
                if (!success && job.FailedAttempts >= MaxNumRetry)
                {
                    Logger.Error("Retry job reached max attempts id={0}", job.Id);
                }
                using (var db = Sqlite.GetDatabase())
                using (var transaction = db.GetTransaction())
                {
                    db.Delete(job);
                    transaction.Complete();
                }
            }
            return success;
        }

        /// <summary>
        ///     Attempt to make an http request in behalf of the user.
        /// </summary>
        /// <param name="job">Job to attempt to make a request to.</param>
        /// <returns>True if it performed the request successfully, otherwise false.</returns>
        private bool AttemptJob(RetryJob job)
        {
            // An exception from reading the job data (for example FormatException or
            // CryptographicException) propagates to ProcessNextJob, which deletes the job.
            var requests = job.GetRequestData();
            var reqCount = requests.Count();
            var uris = new Uri[reqCount];

            Logger.Info("Attempting retryjob id={0} num_requests={1} attempt_num={2}", job.Id, reqCount, job.FailedAttempts);

            // A job with no requests counts as a success and is removed.
            if (reqCount == 0)
                return true;

            var httpTasks = new Task<HttpResponseMessage>[reqCount];
            for (var i = 0; i < reqCount; i++)
            {
                var data = requests[i];
                var createClientFunc = data.Authenticated ? CreateAuthorizedClient : CreateClient;
                // Each request is awaited before its client is disposed, so the requests run one
                // at a time in order. Disposing the client before Wait could cancel the send.
                using (var client = createClientFunc())
                {
                    var uri = new Uri(data.Url);
                    uris[i] = uri;
                    var request = new HttpRequestMessage(new HttpMethod(data.Method), uri);
                    request.Content = new JsonContent(data.JsonBody);
                    httpTasks[i] = client.SendAsync(request);
                    // A failed or canceled send throws AggregateException here, aborting the
                    // remaining requests of this job; the whole job is retried later.
                    httpTasks[i].Wait();
                }
            }
            for (var i = 0; i < reqCount; i++)
            {
                var result = httpTasks[i].Result;
                if (result != null && !result.IsSuccessStatusCode)
                {
                    var uri = uris[i];
                    Logger.Error("Retry job failed id={0} status_code={1} path={2} host={3}", job.Id, result.StatusCode, uri.AbsolutePath, uri.Host);
                }
            }
            // The job succeeds only if every request does. 401 and 400 also count as done, because
            // re-sending the same request would get the same answer, so retrying them would only
            // use up attempts.
            return httpTasks.All(task => task.Result != null && (task.Result.IsSuccessStatusCode || task.Result.StatusCode == HttpStatusCode.Unauthorized || task.Result.StatusCode == HttpStatusCode.BadRequest));
        }
    }
}

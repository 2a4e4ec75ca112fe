/*
 * Runs caller work through TaskFactory.StartNew, with each delegate wrapped in a using block
 * around a TaskHelper built from a caller-given description. Every overload forwards to the
 * framework StartNew with an equivalent delegate. Func overloads store the result in a local
 * before the block ends, so the helper is disposed before the value becomes the task's result. An
 * exception from the delegate still disposes the helper and then faults the returned task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Elvilia.Helpers;

namespace Elvilia.Extensions {
    public static class TaskFactoryExtensions {
        #region Extended Methods
        /// <summary>
        /// TaskHelper wraps the work with its description and is disposed even if the action
        /// throws.
        /// </summary>
        public static Task StartNew(this TaskFactory factory, string description, Action action) {
            // Because TaskScheduler.Default is passed explicitly, this work runs on the thread
            // pool even when the factory was built with another scheduler.
            return factory.StartNew(() => {
                using (new TaskHelper(description)) {
                    action();
                }
            }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
        }

        public static Task<TResult> StartNew<TResult>(this TaskFactory factory, string description, Func<TResult> func) {
            // This overload has no explicit scheduler, so the factory's own defaults apply.
            return factory.StartNew(() => {
                TResult result;
                // The result is captured inside the using block, so TaskHelper is disposed before
                // the value is returned.
                using (new TaskHelper(description)) {
                    result = func();
                }
                return result;
            });
        }

        /// <summary>
        /// No token, options or scheduler are passed here, so the generic factory's own defaults
        /// apply.
        /// </summary>
        public static Task<TResult> StartNew<TResult>(this TaskFactory<TResult> factory, string description, Func<TResult> func) {
            return factory.StartNew(() => {
                TResult result;
                using (new TaskHelper(description)) {
                    result = func();
                }
                return result;
            });
        }

        /// <summary>
        /// The wrapper never checks the token itself, so it only prevents the start if it is
        /// signalled before the task begins; after that, action must observe it.
        /// </summary>
        public static Task StartNew(
        this TaskFactory factory,
        string description,
        Action action,
        CancellationToken cancellationToken,
        TaskCreationOptions creationOptions,
        TaskScheduler scheduler) {
            return factory.StartNew(() => {
                using (new TaskHelper(description)) {
                    action();
                }
            }, cancellationToken, creationOptions, scheduler);
        }

        public static Task<T> StartNew<T>(
        this TaskFactory factory,
        string description,
        Func<T> func,
        CancellationToken cancellationToken,
        TaskCreationOptions creationOptions,
        TaskScheduler scheduler) {
            // Same pattern as the overload above, with the caller choosing cancellation, options
            // and scheduler.
            return factory.StartNew(() => {
                T result;
                using (new TaskHelper(description)) {
                    result = func();
                }
                return result;
            }, cancellationToken, creationOptions, scheduler);
        }

        /// <summary>
        /// This matches the overload above, except that it takes a TaskFactory&lt;TResult&gt;, so
        /// the result type is fixed by the factory.
        /// </summary>
        public static Task<TResult> StartNew<TResult>(
        this TaskFactory<TResult> factory,
        string description,
        Func<TResult> function,
        CancellationToken cancellationToken,
        TaskCreationOptions creationOptions,
        TaskScheduler scheduler) {
            return factory.StartNew(() => {
                TResult result;
                using (new TaskHelper(description)) {
                    result = function();
                }
                return result;
            }, cancellationToken, creationOptions, scheduler);
        }
        #endregion


    }
}

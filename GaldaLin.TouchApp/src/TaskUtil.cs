/*
 * Provides static task helpers: ready-made completed, canceled and faulted tasks, bounded retry of
 * an async operation, reordering tasks by completion, fail-fast joining, cancelling a shared
 * source when any task faults, and concurrency limiting with a semaphore. Every RetryOnFault
 * overload turns its callback into a Func<Exception, Task<bool>> (or null) and hands off to one of
 * two RetryOnFaultInternal loops, which use that bool to decide whether to try again. The
 * Interleaved and WhenAllOrFirstException pairs attach a continuation to every input, and those
 * continuations share a counter or a CountdownEvent while completing TaskCompletionSource objects.
 * Overloads without a token delegate to the token-taking ones with CancellationToken.None.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;

namespace GaldaLin.TouchApp
{
    public static class TaskUtil
    {
        /// <summary>
        /// Cached task returned by CompletedTask; it is created on first read and then shared by
        /// every caller.
        /// </summary>
        static Task _completedTask;

        public static Task CompletedTask {
            get {
                if (_completedTask == null) {
                    // Task.FromResult gives an already-completed Task<bool>, which is exposed as a
                    // plain Task, so callers see no result.
                    _completedTask = Task.FromResult (true);
                }
                return _completedTask;
            }
        }

        /// <summary>
        /// Precondition: the token must already be cancelled. Because Task.Run receives that same
        /// cancelled token, the returned task ends in the Canceled state rather than Faulted.
        /// </summary>
        public static Task FromCanceled (CancellationToken cancelToken)
        {
            if (!cancelToken.IsCancellationRequested)
                throw new ArgumentException ("CancellationToken does not have a cancellation requested", "cancelToken");

            return Task.Run (() => {
                cancelToken.ThrowIfCancellationRequested ();
            }, cancelToken);
        }

        public static Task<T> FromCanceled<T> (CancellationToken cancelToken)
        {
            if (!cancelToken.IsCancellationRequested)
                throw new ArgumentException ("CancellationToken does not have a cancellation requested", "cancelToken");

            return Task.Run (() => {
                cancelToken.ThrowIfCancellationRequested ();

                // This value is never observed, since the line above throws first; it exists only
                // so the lambda has the Func<T> shape that Task.Run<T> needs.
                return default(T);
            }, cancelToken);
        }

        /// <summary>
        /// Reuses the generic version with bool; a faulted Task&lt;bool&gt; is returned as a plain
        /// Task carrying the same exception.
        /// </summary>
        public static Task FromException (Exception ex)
        {
            if (ex == null)
                throw new ArgumentNullException ("ex");

            return FromException<bool> (ex);
        }

        public static Task<T> FromException<T> (Exception ex)
        {
            if (ex == null)
                throw new ArgumentNullException ("ex");
            
            var tcs = new TaskCompletionSource<T> ();
            // The task is faulted before it is returned, so awaiting it rethrows ex at once.
            tcs.TrySetException (ex);

            return tcs.Task;
        }

        /// <summary>
        /// maxTries counts total calls, not extra retries. With 3, function runs up to three times
        /// back to back; with 0, it never runs and the result is default(T).
        /// </summary>
        public static Task<T> RetryOnFault<T> (Func<Task<T>> function, int maxTries)
        {
            if (function == null)
                throw new ArgumentNullException ("function");
            if (maxTries < 0)
                throw new ArgumentOutOfRangeException ("maxTries", maxTries, "maxTries must be non-negative got:");

            return RetryOnFaultInternal (function, maxTries, null);
        }

        public static Task<T> RetryOnFault<T> (Func<Task<T>> function, int maxTries, Func<Exception, Task> retryWhen)
        {
            if (function == null)
                throw new ArgumentNullException ("function");
            if (maxTries < 0)
                throw new ArgumentOutOfRangeException ("maxTries", maxTries, "maxTries must be non-negative got:");
            if (retryWhen == null)
                return RetryOnFaultInternal (function, maxTries, null);

            // Whatever the retryWhen task ends as, ContinueWith maps it to true, so the loop waits
            // for it to finish and then always retries.
            return RetryOnFaultInternal (function, maxTries, x => retryWhen (x).ContinueWith (t => true));
        }

        public static Task<T> RetryOnFault<T> (Func<Task<T>> function, int maxTries, Action<Exception> onException)
        {
            if (function == null)
                throw new ArgumentNullException ("function");
            if (maxTries < 0)
                throw new ArgumentOutOfRangeException ("maxTries", maxTries, "maxTries must be non-negative got:");
            if (onException == null)
                return RetryOnFaultInternal (function, maxTries, null);
            
            // The callback runs synchronously, and the already-completed true task makes the next
            // attempt start with no pause.
            return RetryOnFaultInternal (function, maxTries, x => {
                onException (x);
                return Task.FromResult (true);
            });
        }

        public static Task<T> RetryOnFault<T> (Func<Task<T>> function, int maxTries, Func<Task> onException)
        {
            if (function == null)
                throw new ArgumentNullException ("function");
            if (maxTries < 0)
                throw new ArgumentOutOfRangeException ("maxTries", maxTries, "maxTries must be non-negative got:");
            if (onException == null)
                return RetryOnFaultInternal (function, maxTries, null);

            // The caught exception is not passed on; this callback is only told that an attempt
            // failed.
            return RetryOnFaultInternal (function, maxTries, x => onException().ContinueWith (t => true));
        }

        /// <summary>
        /// This callback decides directly: returning false stops retrying and rethrows that
        /// attempt's exception. Passing null means every failure is retried until maxTries runs
        /// out.
        /// </summary>
        public static Task<T> RetryOnFault<T> (Func<Task<T>> function, int maxTries, Func<Exception, Task<bool>> onException)
        {
            if (function == null)
                throw new ArgumentNullException ("function");
            if (maxTries < 0)
                throw new ArgumentOutOfRangeException ("maxTries", maxTries, "maxTries must be non-negative got:");
            
            return RetryOnFaultInternal (function, maxTries, onException);
        }

        /// <summary>
        /// Example with maxTries 3 and msDelay 500: fail, wait 500 ms, fail, wait 500 ms, then the
        /// third failure propagates. There is no delay after the last attempt, because the loop
        /// throws before consulting the callback. An msDelay of 0 still goes through Task.Delay.
        /// </summary>
        public static Task<T> RetryOnFault<T> (Func<Task<T>> function, int maxTries, int msDelay, Action<Exception> onException = null)
        {
            if (function == null)
                throw new ArgumentNullException ("function");
            if (maxTries < 0)
                throw new ArgumentOutOfRangeException ("maxTries", maxTries, "maxTries must be non-negative got:");
            if (msDelay < 0)
                throw new ArgumentOutOfRangeException ("msDelay", msDelay, "msDelay must be non-negative got:");
            if (onException == null)
                return RetryOnFaultInternal (function, maxTries, x => Task.Delay (msDelay).ContinueWith (t => true));

            return RetryOnFaultInternal (function, maxTries, x => {
                onException (x);
                return Task.Delay (msDelay).ContinueWith (t => true);
            });
        }

        /// <summary>
        /// Every exit is a return of a successful result, a throw, or the fall-through after zero
        /// iterations. retryWhen is consulted only between attempts, never after the last one.
        /// </summary>
        static async Task<T> RetryOnFaultInternal<T> (Func<Task<T>> function, int maxTries, Func<Exception, Task<bool>> retryWhen)
        {
            for (var i = 0; i < maxTries; ++i) {
                try {
                    // Because of ConfigureAwait(false), later attempts and the retryWhen callback
                    // may run off the caller's synchronization context.
                    return await function ().ConfigureAwait (false);
                } catch (OperationCanceledException) {
                    // Cancellation, including TaskCanceledException, is never retried and always
                    // propagates straight out.
                    throw;
                } catch (Exception ex) {
                    // On the final attempt the exception is rethrown with throw;, and retryWhen is
                    // not called.
                    if (i == maxTries - 1)
                        throw;

                    if (retryWhen != null &&
                        !await retryWhen (ex).ConfigureAwait (false)) {
                        // A false answer ends the retries early with the exception from this
                        // attempt.
                        throw ex;
                    }
                }
            }

            // Reached only when maxTries is 0, since every iteration either returns or throws.
            return default(T);
        }

        public static Task RetryOnFault (Func<Task> function, int maxTries)
        {
            if (function == null)
                throw new ArgumentNullException ("function");
            if (maxTries < 0)
                throw new ArgumentOutOfRangeException ("maxTries", maxTries, "maxTries must be non-negative got:");

            return RetryOnFaultInternal (function, maxTries, null);
        }

        public static Task RetryOnFault (Func<Task> function, int maxTries, Func<Exception, Task> retryWhen)
        {
            if (function == null)
                throw new ArgumentNullException ("function");
            if (maxTries < 0)
                throw new ArgumentOutOfRangeException ("maxTries", maxTries, "maxTries must be non-negative got:");
            if (retryWhen == null)
                return RetryOnFaultInternal (function, maxTries, null);

            return RetryOnFaultInternal (function, maxTries, x => retryWhen (x).ContinueWith (t => true));
        }

        public static Task RetryOnFault (Func<Task> function, int maxTries, Action<Exception> onException)
        {
            if (function == null)
                throw new ArgumentNullException ("function");
            if (maxTries < 0)
                throw new ArgumentOutOfRangeException ("maxTries", maxTries, "maxTries must be non-negative got:");
            if (onException == null)
                return RetryOnFaultInternal (function, maxTries, null);

            return RetryOnFaultInternal (function, maxTries, x => {
                onException (x);
                return Task.FromResult (true);
            });
        }

        public static Task RetryOnFault (Func<Task> function, int maxTries, Func<Task> onException)
        {
            if (function == null)
                throw new ArgumentNullException ("function");
            if (maxTries < 0)
                throw new ArgumentOutOfRangeException ("maxTries", maxTries, "maxTries must be non-negative got:");
            if (onException == null)
                return RetryOnFaultInternal (function, maxTries, null);

            return RetryOnFaultInternal (function, maxTries, x => onException ().ContinueWith (t => true));
        }

        public static Task RetryOnFault (Func<Task> function, int maxTries, int msDelay, Action<Exception> onException = null)
        {
            if (function == null)
                throw new ArgumentNullException ("function");
            if (maxTries < 0)
                throw new ArgumentOutOfRangeException ("maxTries", maxTries, "maxTries must be non-negative got:");
            if (msDelay < 0)
                throw new ArgumentOutOfRangeException ("msDelay", msDelay, "msDelay must be non-negative got:");
            if (onException == null)
                return RetryOnFaultInternal (function, maxTries, x => Task.Delay (msDelay).ContinueWith (t => true));

            return RetryOnFaultInternal (function, maxTries, x => {
                onException (x);
                return Task.Delay (msDelay).ContinueWith (t => true);
            });
        }

        public static Task RetryOnFault (Func<Task> function, int maxTries, Func<Exception, Task<bool>> onException)
        {
            if (function == null)
                throw new ArgumentNullException ("function");
            if (maxTries < 0)
                throw new ArgumentOutOfRangeException ("maxTries", maxTries, "maxTries must be non-negative got:");

            return RetryOnFaultInternal (function, maxTries, onException);
        }

        /// <summary>
        /// Same loop as the generic version, but success leaves the loop through break. With
        /// maxTries 0 the task completes at once without calling function.
        /// </summary>
        static async Task RetryOnFaultInternal (Func<Task> function, int maxTries, Func<Exception, Task<bool>> retryWhen)
        {
            for (var i = 0; i < maxTries; ++i) {
                try {
                    await function ().ConfigureAwait (false);
                    break;
                } catch (OperationCanceledException) {
                    throw;
                } catch (Exception ex) {
                    if (i == maxTries - 1)
                        throw;

                    if (retryWhen != null &&
                        !await retryWhen (ex).ConfigureAwait (false)) {
                        throw ex;
                    }
                }
            }
        }

        /// <summary>
        /// Yields tasks in the order the inputs finish, not the order they were given. If inputs A,
        /// B and C finish as C, A, B, then the first yielded task takes C's outcome, the second A's
        /// and the third B's. Awaiting the results in sequence therefore handles each one as soon
        /// as it is ready.
        /// </summary>
        public static IEnumerable<Task<T>> Interleaved<T> (IEnumerable<Task<T>> tasks)
        {
            if (tasks == null)
                throw new ArgumentNullException ("tasks");

            // Snapshot the inputs so they are enumerated once and the number of sources matches
            // the number of inputs.
            var inputTasks = tasks.ToList ();
            var sources = (from _ in Enumerable.Range (0, inputTasks.Count)
                            select new TaskCompletionSource<T> ()).ToList ();

            // Starts at -1 so the first Interlocked.Increment returns 0. The atomic increment
            // gives each concurrently running continuation its own distinct slot.
            var nextTaskIndex = -1;
            foreach (var inputTask in inputTasks) {
                // ExecuteSynchronously on the default scheduler completes the slot inline as soon
                // as the input finishes, so slot order follows completion order.
                inputTask.ContinueWith (completed => {
                    var source = sources [Interlocked.Increment (ref nextTaskIndex)];
                    if (completed.IsFaulted) {
                        // Passing InnerExceptions keeps the slot's exception from nesting one
                        // AggregateException inside another.
                        source.TrySetException (completed.Exception.InnerExceptions);
                    } else if (completed.IsCanceled) {
                        source.TrySetCanceled ();
                    } else {
                        source.TrySetResult (completed.Result);
                    }
                }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
            }

            // Deferred query over a fixed list, so every enumeration yields the same task objects.
            return (from source in sources select source.Task);
        }

        /// <summary>
        /// Same scheme as the generic version; a successful input's slot completes with true,
        /// because a plain Task has no result.
        /// </summary>
        public static IEnumerable<Task> Interleaved (IEnumerable<Task> tasks)
        {
            if (tasks == null)
                throw new ArgumentNullException ("tasks");

            var inputTasks = tasks.ToList ();
            var sources = (from _ in Enumerable.Range (0, inputTasks.Count)
                            select new TaskCompletionSource<bool> ()).ToList ();

            var nextTaskIndex = -1;
            foreach (var inputTask in inputTasks) {
                inputTask.ContinueWith (completed => {
                    var source = sources [Interlocked.Increment (ref nextTaskIndex)];
                    if (completed.IsFaulted) {
                        source.TrySetException (completed.Exception.InnerExceptions);
                    } else if (completed.IsCanceled) {
                        source.TrySetCanceled ();
                    } else {
                        source.TrySetResult (true);
                    }
                }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
            }

            return (from source in sources select source.Task);
        }

        /// <summary>
        /// Completes when every input succeeds, or faults (or is cancelled) as soon as any input
        /// faults (or is cancelled), without waiting for the rest.
        /// </summary>
        public static Task WhenAllOrFirstException (IEnumerable<Task> tasks)
        {
            if (tasks == null)
                throw new ArgumentNullException ("tasks");
            return WhenAllOrFirstException (tasks, CancellationToken.None);
        }

        /// <summary>
        /// One continuation per input shares a CountdownEvent and a single TaskCompletionSource.
        /// The first fault or cancellation completes the result; otherwise the continuation that
        /// brings the count to zero completes it with success.
        /// </summary>
        public static Task WhenAllOrFirstException (IEnumerable<Task> tasks, CancellationToken cancelToken)
        {
            if (tasks == null)
                throw new ArgumentNullException ("tasks");
            // A token that is already cancelled gives a cancelled task without looking at the
            // inputs.
            if (cancelToken.IsCancellationRequested)
                return FromCanceled (cancelToken);

            var inputs = tasks.ToList ();
            // The count equals the number of inputs, and each continuation that reaches Signal
            // decrements it once.
            var ce = new CountdownEvent (inputs.Count);
            var tcs = new TaskCompletionSource<bool> ();

            Action<Task> onCompleted = completed => {
                // Catches a cancellation that arrives after this call returned; the result is
                // cancelled by the next input to finish.
                if ((cancelToken.IsCancellationRequested) && (!tcs.Task.IsCanceled))
                    tcs.TrySetCanceled ();

                // After a cancellation, the rest of this continuation, including its countdown
                // signal, is skipped.
                cancelToken.ThrowIfCancellationRequested ();

                // The Try methods ignore every call after the first one that completes the task,
                // so the earliest fault or cancellation decides the outcome.
                if (completed.IsFaulted)
                    tcs.TrySetException (completed.Exception.InnerExceptions);
                if (completed.IsCanceled)
                    tcs.TrySetCanceled ();
                // Example with three inputs: the third Signal takes the count from 1 to 0 and
                // returns true. If an earlier input already faulted, IsCompleted is true and
                // success is not set.
                if (ce.Signal () && (!tcs.Task.IsCompleted))
                    tcs.TrySetResult (true);
            };

            // The continuations take no token, so each one runs and sees a cancellation that came
            // after this call.
            foreach (var inp in inputs)
                inp.ContinueWith (onCompleted, CancellationToken.None);
            // With no inputs no continuation ever runs, so the result is completed here.
            if (inputs.Count == 0)
                tcs.TrySetResult (true);
            
            return tcs.Task;
        }

        public static Task<T[]> WhenAllOrFirstException<T> (IEnumerable<Task<T>> tasks)
        {
            if (tasks == null)
                throw new ArgumentNullException ("tasks");
            return WhenAllOrFirstException (tasks, CancellationToken.None);
        }

        /// <summary>
        /// Works like the non-generic version, but on success it also gathers the results.
        /// </summary>
        public static Task<T[]> WhenAllOrFirstException<T> (IEnumerable<Task<T>> tasks, CancellationToken cancelToken)
        {
            if (tasks == null)
                throw new ArgumentNullException ("tasks");
            if (cancelToken.IsCancellationRequested)
                return FromCanceled<T[]> (cancelToken);

            var inputs = tasks.ToList ();
            var ce = new CountdownEvent (inputs.Count);
            var tcs = new TaskCompletionSource<T[]> ();

            Action<Task> onCompleted = completed => {
                if ((cancelToken.IsCancellationRequested) && (!tcs.Task.IsCanceled))
                    tcs.TrySetCanceled ();

                cancelToken.ThrowIfCancellationRequested ();

                if (completed.IsFaulted)
                    tcs.TrySetException (completed.Exception.InnerExceptions);
                if (completed.IsCanceled)
                    tcs.TrySetCanceled ();
                // Signal returns true only once every input has completed, so reading Result does
                // not block. The array is in input order, not completion order.
                if (ce.Signal () && (!tcs.Task.IsCompleted))
                    tcs.TrySetResult (inputs.Select (t => t.Result).ToArray ());
            };

            foreach (var inp in inputs)
                inp.ContinueWith (onCompleted, CancellationToken.None);
            // Empty input completes at once with an empty array.
            if (inputs.Count == 0)
                tcs.TrySetResult (new T[0]);

            return tcs.Task;
        }

        /// <summary>
        /// Requires a non-null source, which is cancelled when any input faults.
        /// </summary>
        public static IEnumerable<Task> CancelOnException (IEnumerable<Task> tasks, CancellationTokenSource cancelSource)
        {
            if (tasks == null)
                throw new ArgumentNullException (nameof (tasks));
            if (cancelSource == null)
                throw new ArgumentNullException (nameof (cancelSource));
            
            return CancelOnException (tasks, cancelSource, CancellationToken.None);
        }

        public static IEnumerable<Task> CancelOnException (IEnumerable<Task> tasks, CancellationTokenSource cancelSource, CancellationToken cancellationToken)
        {
            if (tasks == null)
                throw new ArgumentNullException (nameof (tasks));
            if (cancelSource == null)
                throw new ArgumentNullException (nameof (cancelSource));

            // Runs once per input. A fault cancels the shared source, at most once thanks to the
            // check, so other work watching its token can stop, then rethrows so this continuation
            // also faults. A cancelled input yields a cancelled continuation.
            Action<Task> onComplete = completed => {
                // A cancelled token stops the continuation here, and because the same token goes
                // to ContinueWith, the continuation may also be cancelled before it runs.
                cancellationToken.ThrowIfCancellationRequested ();

                if (completed.IsFaulted) {
                    if (!cancelSource.IsCancellationRequested)
                        cancelSource.Cancel ();
                    throw completed.Exception;
                } else if (completed.IsCanceled) {
                    throw new TaskCanceledException (completed);
                }
            };

            // Deferred query: continuations are attached only when the result is enumerated, and a
            // new set is attached on each enumeration.
            return from t in tasks
                   select t.ContinueWith (onComplete, cancellationToken);
        }

        public static IEnumerable<Task<T>> CancelOnException<T> (IEnumerable<Task<T>> tasks, CancellationTokenSource cancelSource)
        {
            if (tasks == null)
                throw new ArgumentNullException (nameof (tasks));
            if (cancelSource == null)
                throw new ArgumentNullException (nameof (cancelSource));

            return CancelOnException<T> (tasks, cancelSource, CancellationToken.None);
        }

        public static IEnumerable<Task<T>> CancelOnException<T> (IEnumerable<Task<T>> tasks, CancellationTokenSource cancelSource, CancellationToken cancellationToken)
        {
            if (tasks == null)
                throw new ArgumentNullException (nameof (tasks));
            if (cancelSource == null)
                throw new ArgumentNullException (nameof (cancelSource));

            // Same handling as the non-generic version, but a successful input's value is passed
            // through as the continuation's result.
            Func<Task<T>, T> onComplete = completed => {
                cancellationToken.ThrowIfCancellationRequested ();

                if (completed.IsFaulted) {
                    if (!cancelSource.IsCancellationRequested)
                        cancelSource.Cancel ();
                    throw completed.Exception;
                } else if (completed.IsCanceled) {
                    throw new TaskCanceledException (completed);
                }

                return completed.Result;
            };

            // Deferred like the non-generic version: ContinueWith is called on every input each
            // time this sequence is enumerated.
            return from t in tasks
                   select t.ContinueWith (onComplete, cancellationToken);
        }

        public static IEnumerable<Task<TReturn>> Throttled<TInput, TReturn> (
            IEnumerable<TInput> inputs, Func<TInput, Task<TReturn>> taskFunc, SemaphoreSlim semaphore,
            bool callOnThisThread = false)
        {
            return Throttled (inputs, taskFunc, semaphore, CancellationToken.None, callOnThisThread);
        }

        /// <summary>
        /// Each input becomes a Task.Run that waits for a semaphore slot before calling taskFunc,
        /// so the semaphore's count caps how many run at once. With a count of 2 and five inputs,
        /// five tasks start, two call taskFunc, and the other three wait until a Release frees a
        /// slot.
        /// </summary>
        public static IEnumerable<Task<TReturn>> Throttled<TInput, TReturn> (
            IEnumerable<TInput> inputs, Func<TInput, Task<TReturn>> taskFunc, SemaphoreSlim semaphore,
            CancellationToken cancelToken, bool callOnThisThread = false)
        {
            if (inputs == null)
                throw new ArgumentNullException (nameof (inputs));
            if (taskFunc == null)
                throw new ArgumentNullException (nameof (taskFunc));
            if (semaphore == null)
                throw new ArgumentNullException (nameof (semaphore));

            // A token that is already cancelled means taskFunc is never called; one cancelled task
            // is shared by every element of this deferred sequence.
            if (cancelToken.IsCancellationRequested) {
                var canceledTask = FromCanceled<TReturn> (cancelToken);
                return from input in inputs
                       select canceledTask;
            }
            // ToList starts every Task.Run during this call, instead of waiting for the caller to
            // enumerate.
            return (from input in inputs
                    select Task.Run (async () => {
                        cancelToken.ThrowIfCancellationRequested ();
                        // callOnThisThread is passed as continueOnCapturedContext for this await
                        // and the one on taskFunc.
                        await semaphore.WaitAsync (cancelToken).ConfigureAwait (callOnThisThread);
                        // The try begins only after a slot is acquired, so Release runs only for a
                        // slot this task holds; a cancelled wait releases nothing.
                        try {
                            var ret = await taskFunc (input).ConfigureAwait (callOnThisThread);
                            // If cancellation comes while taskFunc runs, its result is dropped and
                            // the task ends cancelled, while the finally block still frees the
                            // slot.
                            cancelToken.ThrowIfCancellationRequested ();
                            return ret;
                        } finally {
                            semaphore.Release ();
                        }
                    }, cancelToken)).ToList ();
        }

        public static IEnumerable<Task> Throttled<T> (IEnumerable<T> inputs, Func<T, Task> taskFunc, SemaphoreSlim semaphore,
            bool callOnThisThread = false)
        {
            return Throttled (inputs, taskFunc, semaphore, CancellationToken.None, callOnThisThread);
        }

        /// <summary>
        /// Same throttling as the generic version, for operations that return no value.
        /// </summary>
        public static IEnumerable<Task> Throttled<T> (IEnumerable<T> inputs, Func<T, Task> taskFunc, SemaphoreSlim semaphore, 
            CancellationToken cancelToken, bool callOnThisThread = false)
        {
            if (inputs == null)
                throw new ArgumentNullException ("inputs");
            if (taskFunc == null)
                throw new ArgumentNullException ("taskFunc");
            if (semaphore == null)
                throw new ArgumentNullException ("semaphore");
            // As in the generic version, every element of the deferred sequence is the same
            // already-cancelled task, and taskFunc is never called.
            if (cancelToken.IsCancellationRequested) {
                var canceled = FromCanceled (cancelToken);
                return from input in inputs
                       select canceled;
            }
            return (from input in inputs
                    select Task.Run (async () => {
                        cancelToken.ThrowIfCancellationRequested ();
                        await semaphore.WaitAsync (cancelToken).ConfigureAwait (callOnThisThread);
                        try {
                            await taskFunc (input).ConfigureAwait (callOnThisThread);
                            cancelToken.ThrowIfCancellationRequested ();
                        } finally {
                            semaphore.Release ();
                        }
                    }, cancelToken)).ToList ();
        }
    }
}

/*
 * Exercises the task helpers and dictionary helpers. `RetryOnFault` re-runs a task factory until
 * it succeeds, runs out of tries, is stopped by a predicate, or sees a cancellation.
 * `WhenAllOrFirstException` ends on the first fault or cancellation rather than waiting for every
 * input. `CancelOnException`, `Throttled`, `PassThru` and `OnSuccess` are checked by their
 * outcomes. `Ended` bounds every wait to five seconds, so a hang fails the test instead of
 * blocking it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GaldaLin.TouchApp;
using GaldaLin.TouchApp.CollectionExtensions;
using GaldaLin.TouchApp.TaskExtensions;
using Xunit;

namespace GaldaLin.TouchApp.Tests.Library
{
    public class TaskAndCollectionTests
    {
        [Fact]
        public async Task RetryOnFaultRetriesUntilSuccessOrGivesUp()
        {
            int calls = 0;
            // Calls 1 and 2 fault and call 3 returns 3, so three tries are just enough.
            var result = await TaskUtil.RetryOnFault(() => ++calls < 3 ? Task.FromException<int>(new InvalidOperationException()) : Task.FromResult(calls), 3);
            Assert.Equal(3, result);

            calls = 0;
            // Every try fails, and the exception that surfaces is the last one, `try 3`.
            var last = await Assert.ThrowsAsync<InvalidOperationException>(() =>
                TaskUtil.RetryOnFault<int>(() => Task.FromException<int>(new InvalidOperationException("try " + ++calls)), 3));
            Assert.Equal("try 3", last.Message);

            // A predicate that answers false stops retrying after the first failure, so the
            // factory runs once.
            calls = 0;
            await Assert.ThrowsAsync<InvalidOperationException>(() =>
                TaskUtil.RetryOnFault<int>(() => { calls++; return Task.FromException<int>(new InvalidOperationException()); }, 3, e => Task.FromResult(false)));
            Assert.Equal(1, calls);

            // A cancellation is not retried: the factory runs once and the cancellation
            // propagates.
            calls = 0;
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() =>
                TaskUtil.RetryOnFault<int>(() => { calls++; return Task.FromException<int>(new OperationCanceledException()); }, 3));
            Assert.Equal(1, calls);
        }

        /// <summary>The task, once it has ended; fails when it is still running after five seconds.</summary>
        static async Task<T> Ended<T>(T task) where T : Task
        {
            // `WhenAny` returns whichever task ends first; if the delay wins, the assertion fails.
            Assert.Same(task, await Task.WhenAny(task, Task.Delay(5000)));
            return task;
        }

        [Fact]
        public async Task WhenAllOrFirstExceptionStopsAtTheFirstFault()
        {
            // `never` never completes, so the combined task can end only by reacting to the
            // faulted input.
            var never = new TaskCompletionSource<int>().Task;
            var all = new[] { never, Task.FromException<int>(new TimeoutException()) }.WhenAllOrFirstException();

            var finished = await Task.WhenAny(all, Task.Delay(5000));
            Assert.Same(all, finished);
            await Assert.ThrowsAsync<TimeoutException>(() => all);

            // The results keep input order even though the first task finishes later.
            var values = await new[] { Task.Delay(50).ContinueWith(t => 1), Task.FromResult(2) }.WhenAllOrFirstException();
            Assert.Equal(new[] { 1, 2 }, values);
            // With no inputs, the generic form yields an empty array and the plain form succeeds.
            Assert.Empty((await Ended(new Task<int>[0].WhenAllOrFirstException())).Result);
            Assert.True((await Ended(new Task[0].WhenAllOrFirstException())).IsCompletedSuccessfully);

            // A cancelled input, or a token cancelled while inputs run (as a failed download cancels
            // the batch), ends the whole as cancelled.
            var canceled = Task.FromCanceled<int>(new CancellationToken(true));
            Assert.True((await Ended(new[] { canceled, Task.FromResult(2) }.WhenAllOrFirstException())).IsCanceled);
            Assert.True((await Ended(new Task[] { canceled, Task.CompletedTask }.WhenAllOrFirstException())).IsCanceled);
            // Cancelling the token while the input is still pending ends the whole as cancelled,
            // even though the input later succeeds.
            var batch = new CancellationTokenSource();
            var pending = new TaskCompletionSource<int>();
            var stopped = new[] { pending.Task }.WhenAllOrFirstException(batch.Token);
            batch.Cancel();
            pending.SetResult(1);
            Assert.True((await Ended(stopped)).IsCanceled);

            var source = new CancellationTokenSource();
            // A faulted input still faults its wrapped task, and it also cancels the shared
            // source.
            var watched = TaskUtil.CancelOnException(new[] { Task.FromException(new TimeoutException()) }, source).ToList();
            await Assert.ThrowsAnyAsync<Exception>(() => watched[0]);
            Assert.True(source.IsCancellationRequested);
        }

        [Fact]
        public async Task ThrottledLimitsHowManyRunAtOnce()
        {
            // `most` records the peak number of bodies running at once; the lock keeps the
            // read-compare-write of that peak atomic.
            int running = 0, most = 0;
            var tasks = TaskUtil.Throttled(Enumerable.Range(1, 6), async i =>
            {
                var now = Interlocked.Increment(ref running);
                lock (this) most = Math.Max(most, now);
                // The delay keeps bodies overlapping, so the two-slot semaphore is what limits
                // concurrency.
                await Task.Delay(30);
                Interlocked.Decrement(ref running);
                return i * 10;
            }, new SemaphoreSlim(2));

            var results = await Task.WhenAll(tasks);

            // Results come back in input order, each input multiplied by ten.
            Assert.Equal(new[] { 10, 20, 30, 40, 50, 60 }, results);
            Assert.True(most <= 2);
        }

        [Fact]
        public async Task PassThruAndOnSuccessCallBackByOutcome()
        {
            bool succeeded = false, failed = false;
            // The value passes through unchanged; the first callback runs on success and the third
            // does not.
            Assert.Equal(5, await Task.FromResult(5).PassThru(() => succeeded = true, null, () => failed = true));
            Assert.True(succeeded);
            Assert.False(failed);

            // On a fault, the third callback runs; the first does not, because it would have reset
            // `succeeded` to false.
            var faulted = Task.FromException<int>(new TimeoutException()).PassThru(() => succeeded = false, null, () => failed = true);
            await Assert.ThrowsAnyAsync<Exception>(() => faulted);
            Assert.True(failed);
            Assert.True(succeeded);

            bool ran = false;
            // After a fault, `OnSuccess` skips the callback and ends cancelled rather than
            // rethrowing the fault.
            var skipped = Task.FromException(new TimeoutException()).OnSuccess(() => ran = true);
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => skipped);
            Assert.False(ran);
            Assert.Equal(4, await Task.FromResult(2).OnSuccess(v => v * 2));
        }

        [Fact]
        public void DictionaryHelpersShareAndMerge()
        {
            var inner = new SortedList<string, int> { { "a", 1 } };
            // The wrapper is a live view, so later additions to the inner list show through it.
            var view = new RODictionaryWrapper<string, int>(inner);
            inner["b"] = 2;
            Assert.Equal(2, view["b"]);
            Assert.Equal(2, view.Count);

            var orig = new Dictionary<string, int> { { "a", 1 }, { "b", 1 } };
            // `b` is overwritten, `c` is added and `a` is kept, giving 1, 5, 6 in key order.
            orig.UpdateDictionary(new Dictionary<string, int> { { "b", 5 }, { "c", 6 } });
            Assert.Equal(new[] { 1, 5, 6 }, orig.OrderBy(p => p.Key).Select(p => p.Value));
            // `AsReadonly` hands back the same instance, not a copy.
            Assert.Same(orig, orig.AsReadonly());
            Assert.Throws<ArgumentNullException>(() => orig.UpdateDictionary(null));

            var comparer = new RefEqualityComparer<string>();
            var one = new string('x', 3);
            // Two strings with equal content but built separately are different objects, so
            // reference equality rejects them.
            Assert.False(comparer.Equals(one, new string('x', 3)));
            Assert.True(comparer.Equals(one, one));
        }
    }
}

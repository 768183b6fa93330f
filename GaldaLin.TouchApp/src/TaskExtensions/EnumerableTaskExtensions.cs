using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Threading;

namespace GaldaLin.TouchApp.TaskExtensions
{
    /// <summary>
    /// Extension forms of TaskUtil and Task combinators, so a sequence of tasks can call them
    /// directly.
    /// </summary>
    public static class EnumerableTaskExtensions
    {
        /// <summary>
        /// Null is rejected here so the error names this argument before TaskUtil runs.
        /// </summary>
        public static IEnumerable<Task> Interleaved(this IEnumerable<Task> tasks)
        {
            if (tasks == null)
            {
                throw new ArgumentNullException("tasks");
            }

            return TaskUtil.Interleaved(tasks);
        }

        public static IEnumerable<Task<T>> Interleaved<T>(this IEnumerable<Task<T>> tasks)
        {
            if (tasks == null)
            {
                throw new ArgumentNullException("tasks");
            }

            return TaskUtil.Interleaved<T>(tasks);
        }


        /// <summary>
        /// No null check here; Task.WhenAll throws ArgumentNullException itself for a null sequence
        /// and ArgumentException for a null element.
        /// </summary>
        public static Task WhenAll(this IEnumerable<Task> tasks)
        {
            return Task.WhenAll(tasks);
        }

        public static Task<T[]> WhenAll<T>(this IEnumerable<Task<T>> tasks)
        {
            return Task.WhenAll<T>(tasks);
        }


        /// <summary>
        /// Returns the first task to finish, typed as plain Task; its result is that finished task,
        /// not its outcome.
        /// </summary>
        public static Task WhenAny(this IEnumerable<Task> tasks)
        {
            return Task.WhenAny(tasks);
        }

        /// <summary>
        /// The returned task completes with the first finished task, which may be faulted or
        /// canceled; await it again to observe its result.
        /// </summary>
        public static Task<Task<T>> WhenAny<T>(this IEnumerable<Task<T>> tasks)
        {
            return Task.WhenAny<T>(tasks);
        }

        /// <summary>
        /// Returns a Task that waits for all tasks given to it to finish executing, control returns to the calling method as soon as one of the tasks throws an exception.
        /// </summary>
        public static Task WhenAllOrFirstException(this IEnumerable<Task> tasks)
        {
            if (tasks == null)
            {
                throw new ArgumentNullException("tasks");
            }

            return TaskUtil.WhenAllOrFirstException(tasks);
        }


        /// <summary>
        /// Returns a Task that waits for all tasks given to it to finish executing, control returns to the calling method as soon as one of the tasks throws an exception.
        /// </summary>
        public static Task WhenAllOrFirstException(this IEnumerable<Task> tasks, CancellationToken cancellationToken)
        {
            if (tasks == null)
            {
                throw new ArgumentNullException("tasks");
            }

            return TaskUtil.WhenAllOrFirstException(tasks, cancellationToken);
        }


        /// <summary>
        /// Returns a Task that waits for all tasks given to it to finish executing, control returns to the calling method as soon as one of the tasks throws an exception.
        /// </summary>
        public static Task<T[]> WhenAllOrFirstException<T>(this IEnumerable<Task<T>> tasks)
        {
            if (tasks == null)
            {
                throw new ArgumentNullException("tasks");
            }

            return TaskUtil.WhenAllOrFirstException<T>(tasks);
        }


        /// <summary>
        /// Returns a Task that waits for all tasks given to it to finish executing, control returns to the calling method as soon as one of the tasks throws an exception.
        /// </summary>
        public static Task<T[]> WhenAllOrFirstException<T>(this IEnumerable<Task<T>> tasks, CancellationToken cancellationToken)
        {
            if (tasks == null)
            {
                throw new ArgumentNullException("tasks");
            }

            return TaskUtil.WhenAllOrFirstException<T>(tasks, cancellationToken);
        }
    }
}

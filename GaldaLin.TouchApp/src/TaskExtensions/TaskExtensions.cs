using System;
using System.Threading;
using System.Threading.Tasks;

namespace GaldaLin.TouchApp.TaskExtensions
{
	/// <summary>
	/// Extension methods that attach callbacks to a task by its final state: ran to completion,
	/// canceled or faulted. Each overload without a token forwards CancellationToken.None, and each
	/// overload taking a plain Action wraps it so the task argument is ignored.
	/// </summary>
	public static class TaskExtensions
	{
		/// <summary>
		/// Convenience overload. The callbacks take no arguments, and no token is used, so the
		/// continuation is never canceled by a token.
		/// </summary>
		public static Task PassThru(this Task task, Action success = null, Action canceled = null, Action failed = null, TaskScheduler taskScheduler = null)
		{
			if (task == null) throw new ArgumentNullException("task");

			return task.PassThru(CancellationToken.None, success, canceled, failed, taskScheduler);
		}

		/// <summary>
		/// Pass back the same task you took in, but insert a callback action for the given states
		/// </summary>
		/// <param name="task">Task.</param>
		/// <param name="cancellationToken">Task Cancellation token.</param>
		/// <param name="success">Successful state callback delegate.</param>
		/// <param name="canceled">Canceled state callback delegate.</param>
		/// <param name="failed">Failed state callback delegate.</param>
		/// <param name="taskScheduler">Task scheduler. If none specified then TaskScheduler.Current will be used.</param>
		/// <returns>Original task passed in</returns>
		public static Task PassThru(this Task task, CancellationToken cancellationToken, Action success = null, Action canceled = null, Action failed = null, TaskScheduler taskScheduler = null)
		{
			if (task == null) throw new ArgumentNullException("task");
			// A token that is already canceled returns a canceled task straight away. No
			// continuation is registered and no callback ever runs, even if the task later
			// completes.
			if (cancellationToken.IsCancellationRequested) return TaskUtil.FromCanceled(cancellationToken);

			Action<Task> succ = null;
			Action<Task> canc = null;
			Action<Task> fail = null;

			// Each parameterless callback is wrapped only when it is given, so a null callback
			// stays null and is skipped by the Action<Task> overload.
			if (success != null) succ = t => { success(); };
			if (canceled != null) canc = t => { canceled(); };
			if (failed != null) fail = t => { failed(); };

			return task.PassThru(cancellationToken, succ, canc, fail, taskScheduler);
		}



		/// <summary>
		/// Generic counterpart of the parameterless overload. The result type flows through, so the
		/// caller still gets a Task&lt;T&gt;.
		/// </summary>
		public static Task<T> PassThru<T>(this Task<T> task, Action success = null, Action canceled = null, Action failed = null, TaskScheduler taskScheduler = null)
		{
			if (task == null) throw new ArgumentNullException("task");

			return task.PassThru(CancellationToken.None, success, canceled, failed, taskScheduler);
		}

		/// <summary>
		/// Pass back the same task you took in, but insert a callback action for the given states
		/// </summary>
		/// <param name="task">Task.</param>
		/// <param name="cancellationToken">Task Cancellation token.</param>
		/// <param name="success">Successful state callback delegate.</param>
		/// <param name="canceled">Canceled state callback delegate.</param>
		/// <param name="failed">Failed state callback delegate.</param>
		/// <param name="taskScheduler">Task scheduler. If none specified then TaskScheduler.Current will be used.</param>
		/// <typeparam name="T">Result type of the task.</typeparam>
		/// <returns>Original task passed in</returns>
		public static Task<T> PassThru<T>(this Task<T> task, CancellationToken cancellationToken, Action success = null, Action canceled = null, Action failed = null, TaskScheduler taskScheduler = null)
		{
			if (task == null) throw new ArgumentNullException("task");
			// Same early exit as the non-generic form. The canceled task is typed as Task<T>, so
			// the call still chains.
			if (cancellationToken.IsCancellationRequested) return TaskUtil.FromCanceled<T>(cancellationToken);

			Action<Task<T>> succ = null;
			Action<Task<T>> canc = null;
			Action<Task<T>> fail = null;

			if (success != null) succ = t => { success(); };
			if (canceled != null) canc = t => { canceled(); };
			if (failed != null) fail = t => { failed(); };

			return task.PassThru<T>(cancellationToken, succ, canc, fail, taskScheduler);
		}



		public static Task PassThru(this Task task, Action<Task> success = null, Action<Task> canceled = null, Action<Task> failed = null, TaskScheduler taskScheduler = null)
		{
			if (task == null) throw new ArgumentNullException("task");

			return task.PassThru(CancellationToken.None, success, canceled, failed, taskScheduler);
		}

		/// <summary>
		/// Pass back the same task you took in, but insert a callback action for the given states
		/// </summary>
		/// <param name="task">Task.</param>
		/// <param name="cancellationToken">Task Cancellation token.</param>
		/// <param name="success">Successful state callback delegate.</param>
		/// <param name="canceled">Canceled state callback delegate.</param>
		/// <param name="failed">Failed state callback delegate.</param>
		/// <param name="taskScheduler">Task scheduler. If none specified then TaskScheduler.Current will be used.</param>
		/// <returns>Original task passed in</returns>
		public static Task PassThru(this Task task, CancellationToken cancellationToken, Action<Task> success = null, Action<Task> canceled = null, Action<Task> failed = null, TaskScheduler taskScheduler = null)
		{
			if (task == null) throw new ArgumentNullException("task");

			if (cancellationToken.IsCancellationRequested) return TaskUtil.FromCanceled(cancellationToken);

			// Runs the matching callback first and then rethrows the same outcome. The task
			// returned by this method therefore ends canceled, faulted or successful in step with
			// the antecedent, instead of always succeeding as a bare ContinueWith would.
			Action<Task> pass = t =>
			{
				if (t.IsCanceled)
				{
					if (canceled != null) canceled(t);

					// Throwing TaskCanceledException from a continuation marks the continuation
					// itself as canceled, not faulted.
					throw new TaskCanceledException(t);
				}

				if (t.IsFaulted)
				{
					if (failed != null) failed(t);

					// Rethrowing the AggregateException faults the continuation. Callers that
					// inspect its Exception see it nested one level deeper, inside another
					// AggregateException.
					throw t.Exception;
				}

				if (success != null) success(t);

				// The success callback has already run at this point. A cancellation requested
				// during or after that callback still turns the returned task canceled.
				cancellationToken.ThrowIfCancellationRequested();
			};

			// The token is also handed to ContinueWith. If it is canceled before the antecedent
			// finishes, the continuation is canceled without running, so no callback fires. With a
			// null scheduler the callbacks run on TaskScheduler.Current at the time of this call.
			return task.ContinueWith(
				pass,
				cancellationToken,
				TaskContinuationOptions.None,
				taskScheduler ?? TaskScheduler.Current
			);
		}



		public static Task<T> PassThru<T>(this Task<T> task, Action<Task<T>> success = null, Action<Task<T>> canceled = null, Action<Task<T>> failed = null, TaskScheduler taskScheduler = null)
		{
			if (task == null) throw new ArgumentNullException("task");

			return task.PassThru(CancellationToken.None, success, canceled, failed, taskScheduler);
		}

		/// <summary>
		/// Pass back the same task you took in, but insert a callback action for the given states
		/// </summary>
		/// <param name="task">Task.</param>
		/// <param name="cancellationToken">Task Cancellation token.</param>
		/// <param name="success">Successful state callback delegate.</param>
		/// <param name="canceled">Canceled state callback delegate.</param>
		/// <param name="failed">Failed state callback delegate.</param>
		/// <param name="taskScheduler">Task scheduler. If none specified then TaskScheduler.Current will be used.</param>
		/// <typeparam name="T">Result type of the task.</typeparam>
		/// <returns>Original task passed in</returns>
		public static Task<T> PassThru<T>(this Task<T> task, CancellationToken cancellationToken, Action<Task<T>> success = null, Action<Task<T>> canceled = null, Action<Task<T>> failed = null, TaskScheduler taskScheduler = null)
		{
			if (task == null) throw new ArgumentNullException("task");

			if (cancellationToken.IsCancellationRequested) return TaskUtil.FromCanceled<T>(cancellationToken);

			// Same state handling as the non-generic form, but the continuation also hands back
			// t.Result, so the returned Task<T> carries the antecedent's value on success.
			Func<Task<T>, T> pass = t =>
			{
				if (t.IsCanceled)
				{
					if (canceled != null) canceled(t);

					throw new TaskCanceledException(t);
				}

				if (t.IsFaulted)
				{
					if (failed != null) failed(t);

					throw t.Exception;
				}

				if (success != null) success(t);

				cancellationToken.ThrowIfCancellationRequested();

				// Reading Result is safe here and does not block, because the canceled and faulted
				// states were handled above, so t has run to completion.
				return t.Result;
			};

			return task.ContinueWith<T>(
				pass,
				cancellationToken,
				TaskContinuationOptions.None,
				taskScheduler ?? TaskScheduler.Current
			);
		}



		#region OnSuccess

		/// <summary>
		/// If the task calls back in a successful manner, you can expect the given task provided to also be successful.
		/// </summary>
		public static Task OnSuccess(this Task task, Action action)
		{
			if (task == null) throw new ArgumentNullException("task");
			if (action == null) throw new ArgumentNullException("action");

			// The parameterless action is wrapped so that it fits the Action<Task> overload.
			return task.OnSuccess(t => action(), CancellationToken.None);
		}

		public static Task OnSuccess(this Task task, Action action, CancellationToken cancellationToken)
		{
			if (task == null) throw new ArgumentNullException("task");
			if (action == null) throw new ArgumentNullException("action");
			// Already-canceled tokens short-circuit before the wrapping lambda is built.
			if (cancellationToken.IsCancellationRequested) return TaskUtil.FromCanceled(cancellationToken);

			return task.OnSuccess(t => action(), cancellationToken);
		}

		public static Task OnSuccess(this Task task, Action<Task> action)
		{
			if (task == null) throw new ArgumentNullException("task");
			if (action == null) throw new ArgumentNullException("action");

			return task.OnSuccess(action, CancellationToken.None);
		}

		public static Task OnSuccess(this Task task, Action<Task> action, CancellationToken cancellationToken)
		{
			if (task == null) throw new ArgumentNullException("task");
			if (action == null) throw new ArgumentNullException("action");
			if (cancellationToken.IsCancellationRequested) return TaskUtil.FromCanceled(cancellationToken);

			// OnlyOnRanToCompletion means that when the antecedent faults or is canceled, the
			// action is skipped and the returned task ends canceled. The original exception is not
			// propagated through this task.
			return task.ContinueWith(
				action,
				cancellationToken,
				TaskContinuationOptions.OnlyOnRanToCompletion,
				TaskScheduler.Current
			);
		}

		public static Task OnSuccess<T>(this Task<T> task, Action<Task<T>> action)
		{
			if (task == null) throw new ArgumentNullException("task");
			if (action == null) throw new ArgumentNullException("action");

			return task.OnSuccess(action, CancellationToken.None);
		}

		public static Task OnSuccess<T>(this Task<T> task, Action<Task<T>> action, CancellationToken cancellationToken)
		{
			if (task == null) throw new ArgumentNullException("task");
			if (action == null) throw new ArgumentNullException("action");
			if (cancellationToken.IsCancellationRequested) return TaskUtil.FromCanceled(cancellationToken);

			return task.ContinueWith(
				action,
				cancellationToken,
				TaskContinuationOptions.OnlyOnRanToCompletion,
				TaskScheduler.Current
			);
		}

		/// <summary>
		/// Produces a value after the antecedent succeeds. The antecedent itself has no result to
		/// pass in.
		/// </summary>
		public static Task<T> OnSuccess<T>(this Task task, Func<T> func)
		{
			if (task == null) throw new ArgumentNullException("task");
			if (func == null) throw new ArgumentNullException("func");

			return task.OnSuccess(func, CancellationToken.None);
		}

		public static Task<T> OnSuccess<T>(this Task task, Func<T> func, CancellationToken cancellationToken)
		{
			if (task == null) throw new ArgumentNullException("task");
			if (func == null) throw new ArgumentNullException("func");
			if (cancellationToken.IsCancellationRequested) return TaskUtil.FromCanceled<T>(cancellationToken);

			return task.OnTaskSuccess<T>(t => func(), cancellationToken);
		}

		public static Task<Toutput> OnSuccess<Tinput, Toutput>(this Task<Tinput> task, Func<Tinput, Toutput> func)
		{
			if (task == null) throw new ArgumentNullException("task");
			if (func == null) throw new ArgumentNullException("func");

			return task.OnSuccess<Tinput, Toutput>(func, CancellationToken.None);
		}

		public static Task<Toutput> OnSuccess<Tinput, Toutput>(this Task<Tinput> task, Func<Tinput, Toutput> func, CancellationToken cancellationToken)
		{
			if (task == null) throw new ArgumentNullException("task");
			if (func == null) throw new ArgumentNullException("func");
			if (cancellationToken.IsCancellationRequested) return TaskUtil.FromCanceled<Toutput>(cancellationToken);

			// Reading t.Result inside the continuation does not block, because the continuation
			// only runs after the antecedent ran to completion.
			return task.OnTaskSuccess<Tinput, Toutput>(t => func(t.Result), cancellationToken);
		}

		public static Task<T> OnTaskSuccess<T>(this Task task, Func<Task, T> func)
		{
			if (task == null) throw new ArgumentNullException("task");
			if (func == null) throw new ArgumentNullException("func");

			return task.OnTaskSuccess<T>(func, CancellationToken.None);
		}

		/// <summary>
		/// Gives func the completed task itself rather than its result, for callers that need the
		/// task object.
		/// </summary>
		public static Task<T> OnTaskSuccess<T>(this Task task, Func<Task, T> func, CancellationToken cancellationToken)
		{
			if (task == null) throw new ArgumentNullException("task");
			if (func == null) throw new ArgumentNullException("func");
			if (cancellationToken.IsCancellationRequested) return TaskUtil.FromCanceled<T>(cancellationToken);

			return task.ContinueWith(
				func,
				cancellationToken,
				TaskContinuationOptions.OnlyOnRanToCompletion,
				TaskScheduler.Current
			);
		}

		public static Task<Toutput> OnTaskSuccess<Tinput, Toutput>(this Task<Tinput> task, Func<Task<Tinput>, Toutput> func)
		{
			if (task == null) throw new ArgumentNullException("task");
			if (func == null) throw new ArgumentNullException("func");

			return task.OnTaskSuccess<Tinput, Toutput>(func, CancellationToken.None);
		}

		/// <summary>
		/// If func throws, the returned task faults with that exception. If the antecedent does not
		/// succeed, the returned task is canceled instead.
		/// </summary>
		public static Task<Toutput> OnTaskSuccess<Tinput, Toutput>(this Task<Tinput> task, Func<Task<Tinput>, Toutput> func, CancellationToken cancellationToken)
		{
			if (task == null) throw new ArgumentNullException("task");
			if (func == null) throw new ArgumentNullException("func");
			if (cancellationToken.IsCancellationRequested) return TaskUtil.FromCanceled<Toutput>(cancellationToken);

			return task.ContinueWith(
				func,
				cancellationToken,
				TaskContinuationOptions.OnlyOnRanToCompletion,
				TaskScheduler.Current
			);
		}
		#endregion



		#region OnNotSucceed

		/// <summary>
		/// If any part of a task fails to run to completion, this task will run.
		/// </summary>
		public static Task OnNotSucceed(this Task task, Action action)
		{
			if (task == null) throw new ArgumentNullException("task");
			if (action == null) throw new ArgumentNullException("action");

			return task.OnNotSucceed(t => action(), CancellationToken.None);
		}

		/// <summary>
		/// If any part of a task fails to run to completion, this task will run.
		/// </summary>
		public static Task OnNotSucceed(this Task task, Action action, CancellationToken cancellationToken)
		{
			if (task == null) throw new ArgumentNullException("task");
			if (action == null) throw new ArgumentNullException("action");

			// This overload has no early return for an already-canceled token. The overload it
			// calls returns the canceled task instead.
			return task.OnNotSucceed(t => action(), cancellationToken);
		}

		/// <summary>
		/// If any part of a task fails to run to completion, this task will run.
		/// </summary>
		public static Task OnNotSucceed(this Task task, Action<Task> action)
		{
			if (task == null) throw new ArgumentNullException("task");
			if (action == null) throw new ArgumentNullException("action");

			return task.OnNotSucceed(action, CancellationToken.None);
		}

		/// <summary>
		/// If any part of a task fails to run to completion, this task will run.
		/// </summary>
		public static Task OnNotSucceed(this Task task, Action<Task> action, CancellationToken cancellationToken)
		{
			if (task == null) throw new ArgumentNullException("task");
			if (action == null) throw new ArgumentNullException("action");
			if (cancellationToken.IsCancellationRequested) return TaskUtil.FromCanceled(cancellationToken);

			// NotOnRanToCompletion runs the action for both faulted and canceled antecedents.
			// After a successful antecedent the returned task ends canceled.
			return task.ContinueWith(
				action,
				cancellationToken,
				TaskContinuationOptions.NotOnRanToCompletion,
				TaskScheduler.Current
			);
		}

		/// <summary>
		/// If any part of a task fails to run to completion, this task will run.
		/// </summary>
		public static Task OnNotSucceed<T>(this Task<T> task, Action<Task<T>> action)
		{
			if (task == null) throw new ArgumentNullException("task");
			if (action == null) throw new ArgumentNullException("action");

			return task.OnNotSucceed(action, CancellationToken.None);
		}

		/// <summary>
		/// If any part of a task fails to run to completion, this task will run.
		/// </summary>
		public static Task OnNotSucceed<T>(this Task<T> task, Action<Task<T>> action, CancellationToken cancellationToken)
		{
			if (task == null) throw new ArgumentNullException("task");
			if (action == null) throw new ArgumentNullException("action");
			if (cancellationToken.IsCancellationRequested) return TaskUtil.FromCanceled(cancellationToken);

			return task.ContinueWith(
				action,
				cancellationToken,
				TaskContinuationOptions.NotOnRanToCompletion,
				TaskScheduler.Current
			);
		}
		#endregion



		#region OnCanceled
		/// <summary>
		/// If the task has been canceled at any time, this task will run.
		/// </summary>
		public static Task OnCanceled(this Task task, Action action)
		{
			if (task == null) throw new ArgumentNullException("task");
			if (action == null) throw new ArgumentNullException("action");

			return task.OnCanceled(t => action(), CancellationToken.None);
		}

		/// <summary>
		/// If the task has been canceled at any time, this task will run.
		/// </summary>
		public static Task OnCanceled(this Task task, Action action, CancellationToken cancellationToken)
		{
			if (task == null) throw new ArgumentNullException("task");
			if (action == null) throw new ArgumentNullException("action");

			return task.OnCanceled(t => action(), cancellationToken);
		}

		/// <summary>
		/// If the task has been canceled at any time, this task will run.
		/// </summary>
		public static Task OnCanceled(this Task task, Action<Task> action)
		{
			if (task == null) throw new ArgumentNullException("task");
			if (action == null) throw new ArgumentNullException("action");

			return task.OnCanceled(action, CancellationToken.None);
		}

		/// <summary>
		/// If the task has been canceled at any time, this task will run.
		/// </summary>
		public static Task OnCanceled(this Task task, Action<Task> action, CancellationToken cancellationToken)
		{
			if (task == null) throw new ArgumentNullException("task");
			if (action == null) throw new ArgumentNullException("action");
			if (cancellationToken.IsCancellationRequested) return TaskUtil.FromCanceled(cancellationToken);

			// OnlyOnCanceled skips the action when the antecedent faults or succeeds, and the
			// returned task is then canceled.
			return task.ContinueWith(
				action,
				cancellationToken,
				TaskContinuationOptions.OnlyOnCanceled,
				TaskScheduler.Current
			);
		}

		/// <summary>
		/// If the task has been canceled at any time, this task will run.
		/// </summary>
		public static Task OnCanceled<T>(this Task<T> task, Action<Task<T>> action)
		{
			if (task == null) throw new ArgumentNullException("task");
			if (action == null) throw new ArgumentNullException("action");

			return task.OnCanceled(action, CancellationToken.None);
		}

		/// <summary>
		/// If the task has been canceled at any time, this task will run.
		/// </summary>
		public static Task OnCanceled<T>(this Task<T> task, Action<Task<T>> action, CancellationToken cancellationToken)
		{
			if (task == null) throw new ArgumentNullException("task");
			if (action == null) throw new ArgumentNullException("action");
			if (cancellationToken.IsCancellationRequested) return TaskUtil.FromCanceled(cancellationToken);

			return task.ContinueWith(
				action,
				cancellationToken,
				TaskContinuationOptions.OnlyOnCanceled,
				TaskScheduler.Current
			);
		}
		#endregion



		/// <summary>
		/// A helper for cancelling tasks on success
		/// </summary>
		/// <returns>The on success.</returns>
		/// <param name="task">Task.</param>
		/// <param name="cancelSource">Cancel source.</param>
		public static Task CancelOnSuccess(this Task task, CancellationTokenSource cancelSource)
		{
			if (task == null) throw new ArgumentNullException("task");
			if (cancelSource == null) throw new ArgumentNullException("cancelSource");

			// The source's own token is used, so a source that is already canceled returns a
			// canceled task at once.
			return task.CancelOnSuccess(cancelSource, cancelSource.Token);
		}

		/// <summary>
		/// A helper for cancelling tasks on success
		/// </summary>
		/// <returns>The on success.</returns>
		/// <param name="task">Task.</param>
		/// <param name="cancelSource">Cancel source.</param>
		/// <param name="cancellationToken">Cancellation token.</param>
		public static Task CancelOnSuccess(this Task task, CancellationTokenSource cancelSource, CancellationToken cancellationToken)
		{
			if (task == null) throw new ArgumentNullException("task");
			if (cancelSource == null) throw new ArgumentNullException("cancelSource");
			if (cancellationToken.IsCancellationRequested) return TaskUtil.FromCanceled(cancellationToken);

			// Cancels the source once the task succeeds, which signals every operation sharing
			// that source. Passing the source's own token means the continuation is dropped if the
			// source is canceled first.
			return task.OnSuccess(cancelSource.Cancel, cancellationToken);
		}



		#region helpers for OnException

		/// <summary>
		/// A helper for cancelling tasks when an exception occures
		/// </summary>
		/// <returns>The on exception.</returns>
		/// <param name="task">Task.</param>
		/// <param name="cancelSource">Cancel source.</param>
		public static Task CancelOnException(this Task task, CancellationTokenSource cancelSource)
		{
			if (task == null) throw new ArgumentNullException("task");
			if (cancelSource == null) throw new ArgumentNullException("cancelSource");

			return task.CancelOnException(cancelSource, cancelSource.Token);
		}

		/// <summary>
		/// A helper for cancelling tasks when an exception occures
		/// </summary>
		/// <returns>The on exception.</returns>
		/// <param name="task">Task.</param>
		/// <param name="cancelSource">Cancel source.</param>
		/// <param name="cancellationToken">Cancellation token.</param>
		public static Task CancelOnException(this Task task, CancellationTokenSource cancelSource, CancellationToken cancellationToken)
		{
			if (task == null) throw new ArgumentNullException("task");
			if (cancelSource == null) throw new ArgumentNullException("cancelSource");
			if (cancellationToken.IsCancellationRequested) return TaskUtil.FromCanceled(cancellationToken);

			// Cancels the source only when the task faults. A canceled antecedent does not trigger
			// it.
			return task.OnException(cancelSource.Cancel, cancellationToken);
		}
		#endregion



		#region OnException

		/// <summary>
		/// If the task throws an exception at any time, this task will run.
		/// </summary>
		public static Task OnException(this Task task, Action action)
		{
			if (task == null) throw new ArgumentNullException("task");
			if (action == null) throw new ArgumentNullException("action");

			return task.OnException(t => action(), CancellationToken.None);
		}

		/// <summary>
		/// If the task throws an exception at any time, this task will run.
		/// </summary>
		public static Task OnException(this Task task, Action action, CancellationToken cancellationToken)
		{
			if (task == null) throw new ArgumentNullException("task");
			if (action == null) throw new ArgumentNullException("action");
			if (cancellationToken.IsCancellationRequested) return TaskUtil.FromCanceled(cancellationToken);

			return task.OnException(t => action(), cancellationToken);
		}

		/// <summary>
		/// If the task throws an exception at any time, this task will run.
		/// </summary>
		public static Task OnException(this Task task, Action<Task> action)
		{
			if (task == null) throw new ArgumentNullException("task");
			if (action == null) throw new ArgumentNullException("action");

			return task.OnException(action, CancellationToken.None);
		}

		/// <summary>
		/// If the task throws an exception at any time, this task will run.
		/// </summary>
		public static Task OnException(this Task task, Action<Task> action, CancellationToken cancellationToken)
		{
			if (task == null) throw new ArgumentNullException("task");
			if (action == null) throw new ArgumentNullException("action");
			if (cancellationToken.IsCancellationRequested) return TaskUtil.FromCanceled(cancellationToken);

			// OnlyOnFaulted observes the faulted task through the action. The exception is not
			// rethrown into the returned task, which ends canceled for non-faulted antecedents.
			return task.ContinueWith(
				action,
				cancellationToken,
				TaskContinuationOptions.OnlyOnFaulted,
				TaskScheduler.Current
			);
		}

		/// <summary>
		/// If the task throws an exception at any time, this task will run.
		/// </summary>
		public static Task OnException<T>(this Task<T> task, Action<Task<T>> action)
		{
			if (task == null) throw new ArgumentNullException("task");
			if (action == null) throw new ArgumentNullException("action");

			return task.OnException(action, CancellationToken.None);
		}

		/// <summary>
		/// If the task throws an exception at any time, this task will run.
		/// </summary>
		public static Task OnException<T>(this Task<T> task, Action<Task<T>> action, CancellationToken cancellationToken)
		{
			if (task == null) throw new ArgumentNullException("task");
			if (action == null) throw new ArgumentNullException("action");
			if (cancellationToken.IsCancellationRequested) return TaskUtil.FromCanceled(cancellationToken);

			return task.ContinueWith(
				action,
				cancellationToken,
				TaskContinuationOptions.OnlyOnFaulted,
				TaskScheduler.Current
			);
		}
		#endregion
	}
}

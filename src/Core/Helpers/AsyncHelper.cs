/*
 * Runs async delegates to completion from synchronous code: each is started on the thread pool
 * through one shared TaskFactory, and the caller blocks on the unwrapped task.
 * GetAwaiter().GetResult() rethrows the original exception instead of an AggregateException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DORNEFEN.Core.Helpers;

public static class AsyncHelper
{
    /// <summary>
    /// Because of TaskScheduler.Default, the delegate starts on a pool thread, so its awaits do not
    /// resume on a caller's synchronization context that is blocked waiting.
    /// </summary>
    private static readonly TaskFactory _taskFactory = new TaskFactory(CancellationToken.None,
        TaskCreationOptions.None,
        TaskContinuationOptions.None,
        TaskScheduler.Default);

    public static TResult RunSync<TResult>(
            Func<Task<TResult>> func,
            CancellationToken cancellationToken = default) =>
        _taskFactory
            .StartNew(func, cancellationToken)
            .Unwrap()
            .GetAwaiter()
            .GetResult();

    public static void RunSync(
            Func<Task> func,
            CancellationToken cancellationToken = default) =>
        _taskFactory
            .StartNew(func, cancellationToken)
            .Unwrap()
            .GetAwaiter()
            .GetResult();
}

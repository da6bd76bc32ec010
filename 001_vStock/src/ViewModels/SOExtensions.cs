using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace vStock.ViewModels
{
    public static class SOExtensions
    {
        public static DateTime Adesso()
        {
            return DateTime.Now;
        }

        public async static Task<T> WithTimeout<T>(this Task<T> task, TimeSpan timeOut)
        {
            // Only the feed task is a Task<T>, because Task.Delay returns a plain Task. If the
            // delay finishes first, the result is default(T), which is null for a Stream, and the
            // request is left running; what it yields later is disposed.
            if (await Task.WhenAny(task, Task.Delay(timeOut)).ConfigureAwait(false) is Task<T>) return task.Result;
            _ = task.ContinueWith(t => (t.Result as IDisposable)?.Dispose(), TaskContinuationOptions.OnlyOnRanToCompletion);
            return default(T);
        }
    }
}

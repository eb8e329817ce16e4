// Stands in for the phone's one main (UI) thread: it runs posted work one piece at a time, in order,
// and is the SynchronizationContext of the code it runs, so awaited continuations come back to it.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Platform
{
    sealed class MainThread : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback Work, object State)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        readonly Thread thread;

        public MainThread()
        {
            thread = new Thread(() =>
            {
                SetSynchronizationContext(this);
                foreach (var (work, state) in queue.GetConsumingEnumerable()) work(state);
            }) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == thread;

        public override void Post(SendOrPostCallback work, object state) => queue.Add((work, state));

        public override SynchronizationContext CreateCopy() => this;

        // Runs the work on this thread; the task ends when the work and everything it awaits have ended.
        public Task Run(Func<Task> work)
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(async _ =>
            {
                try
                {
                    await work();
                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            }, null);
            return done.Task;
        }
    }
}

// Stand-in for the IDE's SDK: the Microsoft.VisualStudio.Threading types that src/ uses (JoinableTaskFactory).
using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.VisualStudio.Threading
{
    /// <summary>
    /// Runs asynchronous work for code on the main (UI) thread. The main thread has a queue of
    /// continuations; Run pumps it while it waits, so work that switches to the main thread (or
    /// resumes there after an await) runs on the calling main thread instead of deadlocking.
    /// </summary>
    public class JoinableTaskFactory
    {
        private readonly BlockingCollection<Action> _mainThreadQueue = new BlockingCollection<Action>();
        private readonly MainThreadSynchronizationContext _syncContext;

        public JoinableTaskFactory(Thread mainThread)
        {
            MainThread = mainThread;
            _syncContext = new MainThreadSynchronizationContext(this);
        }

        public Thread MainThread { get; }

        internal bool IsOnMainThread
        {
            get { return Thread.CurrentThread == MainThread; }
        }

        internal void PostToMainThread(Action action)
        {
            _mainThreadQueue.Add(action);
        }

        /// <summary>Runs the work to completion, blocking the calling thread, and rethrows its exception.</summary>
        public void Run(Func<Task> asyncMethod)
        {
            Run<bool>(async () => { await asyncMethod(); return true; });
        }

        public T Run<T>(Func<Task<T>> asyncMethod)
        {
            if (!IsOnMainThread)
            {
                // Off the main thread the work runs free; it reaches the main thread through the queue.
                return Task.Run(asyncMethod).GetAwaiter().GetResult();
            }

            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(_syncContext);
            try
            {
                Task<T> task = asyncMethod();
                if (!task.IsCompleted)
                {
                    // Wake the pump when the task completes, whichever thread completes it.
                    task.ContinueWith(t => _mainThreadQueue.Add(() => { }), TaskContinuationOptions.ExecuteSynchronously);
                    while (!task.IsCompleted)
                    {
                        _mainThreadQueue.Take()();
                    }
                }
                return task.GetAwaiter().GetResult();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        /// <summary>
        /// Starts the work without waiting for it (the IDE's returns a JoinableTask; nothing here awaits it). The work runs
        /// on the calling thread up to its first await; what it does on the main thread waits in the main thread's queue.
        /// </summary>
        public Task RunAsync(Func<Task> asyncMethod)
        {
            var previous = SynchronizationContext.Current;
            if (IsOnMainThread)
                SynchronizationContext.SetSynchronizationContext(_syncContext);
            try
            {
                return asyncMethod();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        /// <summary>Resumes the awaiting method on the main thread; completes at once when already there.</summary>
        public MainThreadAwaitable SwitchToMainThreadAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            return new MainThreadAwaitable(this, cancellationToken);
        }

        public struct MainThreadAwaitable
        {
            private readonly JoinableTaskFactory _factory;
            private readonly CancellationToken _cancellationToken;

            internal MainThreadAwaitable(JoinableTaskFactory factory, CancellationToken cancellationToken)
            {
                _factory = factory;
                _cancellationToken = cancellationToken;
            }

            public MainThreadAwaiter GetAwaiter()
            {
                return new MainThreadAwaiter(_factory, _cancellationToken);
            }
        }

        public struct MainThreadAwaiter : ICriticalNotifyCompletion
        {
            private readonly JoinableTaskFactory _factory;
            private readonly CancellationToken _cancellationToken;

            internal MainThreadAwaiter(JoinableTaskFactory factory, CancellationToken cancellationToken)
            {
                _factory = factory;
                _cancellationToken = cancellationToken;
            }

            public bool IsCompleted
            {
                get { return _factory.IsOnMainThread; }
            }

            public void OnCompleted(Action continuation)
            {
                _factory.PostToMainThread(continuation);
            }

            public void UnsafeOnCompleted(Action continuation)
            {
                _factory.PostToMainThread(continuation);
            }

            public void GetResult()
            {
                _cancellationToken.ThrowIfCancellationRequested();
            }
        }

        /// <summary>Sends the continuations of awaits made on the main thread back to the main thread's queue.</summary>
        private sealed class MainThreadSynchronizationContext : SynchronizationContext
        {
            private readonly JoinableTaskFactory _factory;

            public MainThreadSynchronizationContext(JoinableTaskFactory factory)
            {
                _factory = factory;
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                _factory.PostToMainThread(() => d(state));
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }
    }
}

/*
 * Provides mutual exclusion for async code. LockAsync waits on an AsyncSemaphore built with a
 * count of 1 and yields a Releaser. Disposing that Releaser releases the semaphore, so callers
 * hold the lock inside a using block.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DorteFen.Utils
{
    public class AsyncLock
    {
        private readonly AsyncSemaphore m_semaphore;
        private readonly Task<Releaser> m_releaser;

        public AsyncLock()
        {
            m_semaphore = new AsyncSemaphore(1);
            // A completed task is cached here and returned whenever the wait finishes at once, so
            // an uncontended lock allocates nothing new.
            m_releaser = Task.FromResult(new Releaser(this));
        }

        public Task<Releaser> LockAsync()
        {
            Task wait = m_semaphore.WaitAsync();
            if (!wait.IsCompleted)
            {
                // Only when the caller must wait does a continuation build the Releaser.
                // ExecuteSynchronously runs it on the thread that completes the wait.
                return wait.ContinueWith((_, state) => new Releaser((AsyncLock)state),
                                                  this, CancellationToken.None,
                                                  TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
            }
            return m_releaser;
        }

        public struct Releaser : IDisposable
        {
            private readonly AsyncLock m_toRelease;

            internal Releaser(AsyncLock toRelease)
            {
                m_toRelease = toRelease;
            }

            public void Dispose()
            {
                // A default Releaser holds a null reference, so disposing it releases nothing.
                if (m_toRelease != null)
                {
                    m_toRelease.m_semaphore.Release();
                }
            }
        }
    }
}

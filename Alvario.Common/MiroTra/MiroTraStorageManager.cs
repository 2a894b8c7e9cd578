/*
 * Batches positive increments to a named stored counter and writes them after a delay through a
 * delegate found in ActivationFramework. SaveStorageValueDelay adds to a pending delta and starts
 * a one-shot timer on the first addition. The timer callback, Flush and Dispose each write the
 * delta. They clear it only when the write succeeds, so a failed write keeps it for the next one.
 * All instances share one static lock, so writes for different names are serialized against each
 * other.
 */
namespace Alvario.Common.MiroTra
{
    using System;
    using System.Threading;
    using ElbeTor.DalriTor.API;

    public class MiroTraStorageManager : IDisposable
    {
        #region Fields

        private readonly int dueTime;

        private readonly string name;

        private readonly Timer saveToStorageTimer;

        private int deltaValue;

        private bool disposed;

        private bool isStartTimer;
        #endregion

        #region Constructors and Destructors

        public MiroTraStorageManager(string name, int dueTime)
        {
            this.name = name;
            this.dueTime = dueTime;
            // Created stopped; only SaveStorageValueDelay starts it.
            this.saveToStorageTimer = new Timer(this.SaveStorageValueByTimer, null, Timeout.Infinite, Timeout.Infinite);
        }

        ~MiroTraStorageManager()
        {
            // The finalizer path still flushes the pending delta, on the finalizer thread.
            this.Dispose(false);
        }
        #endregion

        #region Static Fields
        
        private static readonly object GuardStore = new object();

        #endregion

        #region Public Methods and Operators

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        
        public void Flush()
        {
            lock (GuardStore)
            {
                // Stopping the timer first keeps a pending tick from firing later. A callback
                // already waiting on the lock still runs, writing a delta of 0 after a successful
                // flush.
                this.saveToStorageTimer.Change(Timeout.Infinite, Timeout.Infinite);
                var result = this.SaveStorageValue(this.deltaValue);
                if (result.IsSuccessful)
                {
                    this.deltaValue = 0;
                }
                this.isStartTimer = false;
            }
        }

        public StorageResult LoadValue()
        {
            lock (GuardStore)
            {
                // Reads by sending a zero increment through the same delegate; CurrentValue
                // carries whatever the delegate returns.
                return this.SaveStorageValue(0);
            }
        }

        public void SaveStorageValueDelay(int value)
        {
            // Zero and negative values are ignored, so this path never lowers the counter.
            if (value <= 0)
            {
                return;
            }
            lock (GuardStore)
            {
                try
                {
                    this.deltaValue += value;
                }
                finally
                {
                    // The timer starts only when no write is pending, and period Zero makes it
                    // fire once. Later additions join the same batch: with dueTime 1000, adding 2
                    // then 3 within a second gives one write of 5.
                    if (this.isStartTimer == false)
                    {
                        this.isStartTimer = true;
                        this.saveToStorageTimer.Change(TimeSpan.FromMilliseconds(this.dueTime), TimeSpan.Zero);
                    }
                }
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Flushes on both paths, but disposes the timer only on the explicit Dispose path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }
            try
            {
                this.Flush();
            }
            finally
            {
                if (disposing)
                {
                    this.saveToStorageTimer?.Dispose();
                }
            }

            this.disposed = true;
        }

        /// <summary>
        /// Any failure yields a default StorageResult with IsSuccessful false and CurrentValue 0.
        /// Failures include a missing or differently typed delegate, an exception, a null result,
        /// or a negative returned value.
        /// </summary>
        private StorageResult SaveStorageValue(int value)
        {
            try
            {
                // ReSharper disable once PossibleNullReferenceException
                var saveFunc = ActivationFramework.Current.FindDelegate(DelegateType.AddToStoreOrIncrementValue) as
                               Func<string, int, Tuple<string, int>>;
                // ReSharper disable once PossibleNullReferenceException
                var result = saveFunc?.Invoke(this.name, value);
                if (result != null)
                {
                    if (result.Item2 >= 0)
                    {
                        return new StorageResult {IsSuccessful = true, CurrentValue = result.Item2};
                    }
                }
            }
            catch
            {
            }
            return new StorageResult();
        }

        private void SaveStorageValueByTimer(object state)
        {
            lock (GuardStore)
            {
                var result = this.SaveStorageValue(this.deltaValue);
                if (result.IsSuccessful)
                {
                    this.deltaValue = 0;
                }
                // Clearing the flag lets the next SaveStorageValueDelay restart the timer, even
                // when this write failed and the delta was kept.
                this.isStartTimer = false;
            }
        }

        #endregion
    }
}

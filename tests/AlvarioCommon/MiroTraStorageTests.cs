using System;
using System.Threading;
using Alvario.Common.MiroTra;
using Xunit;

namespace Tests.AlvarioCommon
{
    /// <summary>
    /// The counter lives in the framework's value store, which the licence tests' fixture sets up
    /// as a host does.
    /// </summary>
    [Collection("ElbeTor licence")]
    public class MiroTraStorageTests
    {
        [Fact]
        public void IncrementsAreBatchedIntoTheFrameworksValueStore()
        {
            // A random name gives each run its own counter, so it starts at zero.
            using (var counter = new MiroTraStorageManager("MiroTraTest" + Guid.NewGuid().ToString("N").Substring(0, 12), 200))
            {
                var start = counter.LoadValue();
                Assert.True(start.IsSuccessful);
                Assert.Equal(0, start.CurrentValue);

                counter.SaveStorageValueDelay(2);
                counter.SaveStorageValueDelay(3);
                // Delayed saves are not visible at once; the loop below waits up to five seconds
                // for the batch of 2 + 3 to land.
                Assert.Equal(0, counter.LoadValue().CurrentValue);
                for (var i = 0; i < 50 && counter.LoadValue().CurrentValue == 0; i++)
                {
                    Thread.Sleep(100);
                }

                Assert.Equal(5, counter.LoadValue().CurrentValue);

                counter.SaveStorageValueDelay(4);
                // Flush writes the pending increment without waiting, so 5 + 4 gives 9.
                counter.Flush();
                Assert.Equal(9, counter.LoadValue().CurrentValue);
            }
        }
    }
}

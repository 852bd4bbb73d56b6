using System;
using System.Threading;
using DongleStandIn;
using Meltazo.Encoders.ProtocolManager;
using Xunit;

// The tests share the stand-in's port, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Meltazo.Encoders.Tests
{
    /// <summary>
    /// Each test gets a fresh dongle stand-in, and the libraries' port to it opened as a caller opens it.
    /// </summary>
    public abstract class DongleTest : IDisposable
    {
        protected static readonly string Port = Environment.GetEnvironmentVariable("DONGLE_PORT") ?? "/dev/ttyUSB9";

        protected Dongle Dongle = new Dongle(Port);
        protected SerialComs Serial = new SerialComs();
        protected LinBus Lin;

        protected DongleTest()
        {
            Assert.True(Serial.OpenComms(Port));
            Lin = new LinBus(Serial);
        }

        public virtual void Dispose()
        {
            Serial.CloseComms();
            Dongle.Dispose();
        }

        /// <summary>
        /// Waits for the stand-in to have acted on a frame that has no answer.
        /// </summary>
        protected static void WaitFor(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(2);
            while (!condition() && DateTime.Now < end)
            {
                Thread.Sleep(5);
            }
            // The condition is checked once more after the two seconds, so a condition met at the
            // deadline still passes.
            Assert.True(condition());
        }
    }
}

// Stand-in for the phone's accelerometer (Microsoft.Devices.Sensors), which MonoGame lacks.
// Holding the Left arrow key tilts the device to the left (Y 0.5), Right to the right (Y -0.5);
// a reading is sent every 20 ms while the sensor is started.
using System;
using System.Threading;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Devices.Sensors
{
    public enum SensorState
    {
        NotSupported,
        Ready,
        Initializing,
        NoData,
        NoPermissions,
        Disabled
    }

    public class AccelerometerFailedException : Exception
    {
    }

    public class AccelerometerReadingEventArgs : EventArgs
    {
        public double Y { get; set; }
    }

    public class Accelerometer
    {
        private Timer m_Timer;

        public SensorState State { get; private set; } = SensorState.Disabled;

        public event EventHandler<AccelerometerReadingEventArgs> ReadingChanged;

        public void Start()
        {
            State = SensorState.Ready;
            m_Timer = new Timer(delegate
            {
                // The keys are read off the game's thread: a reading taken while the game changes
                // its key list is dropped.
                try
                {
                    OnReading(Keyboard.GetState());
                }
                catch (InvalidOperationException)
                {
                }
            }, null, 20, 20);
        }

        public void Stop()
        {
            State = SensorState.Disabled;
            m_Timer.Dispose();
        }

        private void OnReading(KeyboardState keys)
        {
            double y = (keys.IsKeyDown(Keys.Left) ? 0.5 : 0) - (keys.IsKeyDown(Keys.Right) ? 0.5 : 0);
            EventHandler<AccelerometerReadingEventArgs> handler = ReadingChanged;
            if (handler != null)
            {
                handler(this, new AccelerometerReadingEventArgs { Y = y });
            }
        }
    }
}

// Stand-in for the SharpDX.DirectInput assembly, which is not served here, over DirectInput, a Windows
// device API. It stands for the game controllers plugged into the PC and holds only what MelveRio calls.
// The devices and their input come from the text file named by the environment variable
// DIRECTINPUT_DEVICES (no variable or no file: no devices), one entry a line:
//   device <DeviceType> <instance guid> <product name>
//   input <instance guid> <JoystickOffset or Key, by name or number> <value>
// An acquired device returns, as its buffered data, the input lines for its guid that it has not
// returned before, each with its line number as timestamp: a line appended while the program runs is
// a press (value 128) or a release (value 0).
using System;
using System.Collections.Generic;
using System.IO;

namespace SharpDX.DirectInput
{
    public enum DeviceType
    {
        Device, Mouse, Keyboard, Joystick, Gamepad, Driving, Flight, FirstPerson, ControlDevice, ScreenPointer, Remote, Supplemental
    }

    public enum DeviceEnumerationFlags
    {
        AllDevices = 0
    }

    public enum JoystickOffset
    {
        PointOfViewControllers0 = 32,
        PointOfViewControllers3 = 44,
        Buttons0 = 48,
        Buttons3 = 51,
        Buttons127 = 175
    }

    public enum Key
    {
        PageDown = 209
    }

    public class DeviceInstance
    {
        public Guid InstanceGuid { get; internal set; }
        public string ProductName { get; internal set; }
    }

    public class DirectInput : IDisposable
    {
        // The stand-in opens no native handle, so there is nothing to release.
        public void Dispose()
        {
        }

        internal static string[] ReadLines()
        {
            string path = Environment.GetEnvironmentVariable("DIRECTINPUT_DEVICES");
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return new string[0];
            }
            return File.ReadAllLines(path);
        }

        public IList<DeviceInstance> GetDevices(DeviceType type, DeviceEnumerationFlags flags)
        {
            var devices = new List<DeviceInstance>();
            foreach (string line in ReadLines())
            {
                string[] parts = line.Split(new[] { ' ' }, 4, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 4 && parts[0] == "device" && parts[1] == type.ToString())
                {
                    devices.Add(new DeviceInstance { InstanceGuid = new Guid(parts[2]), ProductName = parts[3] });
                }
            }
            return devices;
        }
    }

    public class DeviceProperties
    {
        public int BufferSize { get; set; }
    }

    public class JoystickUpdate
    {
        public JoystickOffset Offset { get; internal set; }
        public int Value { get; internal set; }
        public int Timestamp { get; internal set; }
    }

    public class KeyboardUpdate
    {
        public Key Key { get; internal set; }
        public int Value { get; internal set; }
        public int Timestamp { get; internal set; }
    }

    /// <summary>
    /// One device; T is the type of its buffered updates, made from an input line's control, value and
    /// line number.
    /// </summary>
    public abstract class Device<T>
    {
        readonly Guid _instanceGuid;
        bool _acquired;
        int _linesRead;

        protected Device(DirectInput directInput, Guid instanceGuid)
        {
            _instanceGuid = instanceGuid;
            Properties = new DeviceProperties();
        }

        public DeviceProperties Properties { get; private set; }

        public void Acquire()
        {
            _acquired = true;
        }

        public void Unacquire()
        {
            _acquired = false;
        }

        public void Poll()
        {
            if (!_acquired)
            {
                throw new InvalidOperationException("The device is not acquired.");
            }
        }

        public T[] GetBufferedData()
        {
            Poll();
            var updates = new List<T>();
            string[] lines = DirectInput.ReadLines();
            for (; _linesRead < lines.Length; _linesRead++)
            {
                string[] parts = lines[_linesRead].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                Guid guid;
                if (parts.Length == 4 && parts[0] == "input" && Guid.TryParse(parts[1], out guid) && guid == _instanceGuid)
                {
                    updates.Add(MakeUpdate(parts[2], int.Parse(parts[3]), _linesRead + 1));
                }
            }
            return updates.ToArray();
        }

        protected abstract T MakeUpdate(string control, int value, int timestamp);
    }

    public class Joystick : Device<JoystickUpdate>
    {
        public Joystick(DirectInput directInput, Guid instanceGuid) : base(directInput, instanceGuid)
        {
        }

        protected override JoystickUpdate MakeUpdate(string control, int value, int timestamp)
        {
            return new JoystickUpdate { Offset = (JoystickOffset)Enum.Parse(typeof(JoystickOffset), control), Value = value, Timestamp = timestamp };
        }
    }

    public class Keyboard : Device<KeyboardUpdate>
    {
        public Keyboard(DirectInput directInput, Guid instanceGuid) : base(directInput, instanceGuid)
        {
        }

        protected override KeyboardUpdate MakeUpdate(string control, int value, int timestamp)
        {
            return new KeyboardUpdate { Key = (Key)Enum.Parse(typeof(Key), control), Value = value, Timestamp = timestamp };
        }
    }
}

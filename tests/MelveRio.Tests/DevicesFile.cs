using System;
using System.IO;
using Xunit;

// The tests share Program.Config, the working directory's config.xml and the UDP port 5700.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelveRio.Tests
{
    /// <summary>
    /// The DirectInput stand-in's devices file for one test: a wheel, a gamepad and a keyboard.
    /// </summary>
    sealed class DevicesFile : IDisposable
    {
        public const string Wheel = "3f2a5c1e-0000-0000-0000-000000000001";
        public const string Pad = "3f2a5c1e-0000-0000-0000-000000000002";
        public const string Keys = "3f2a5c1e-0000-0000-0000-000000000003";
        readonly string _path = Path.GetTempFileName();

        public DevicesFile()
        {
            File.WriteAllLines(_path, new[] { "device Driving " + Wheel + " Test Wheel", "device Gamepad " + Pad + " Test Pad", "device Keyboard " + Keys + " Keyboard" });
            Environment.SetEnvironmentVariable("DIRECTINPUT_DEVICES", _path);
        }

        public void Input(string guid, string control, int value)
        {
            File.AppendAllText(_path, "input " + guid + " " + control + " " + value + "\n");
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("DIRECTINPUT_DEVICES", null);
            File.Delete(_path);
        }
    }
}

/*
 * Tests GameControllers against a devices file that SharpDX.DirectInput reads. Each test gets a
 * new file listing a wheel, a gamepad and a keyboard, and a new GameControllers enumerated and
 * acquired over it. Input lines appended to the file are read by Poll and come out as clicks. The
 * tests check the clicks' order, group, code and value name, how filters drop them and how
 * GetFunctionFromClick finds a mapping. Dispose deletes the file and clears its environment
 * variable after each test.
 */
using System;
using System.IO;
using Xunit;

namespace MelveRio.Tests
{
    public class GameControllersTests : IDisposable
    {
        /// <summary>
        /// Field initialisers run in order, so the devices file and its environment variable exist
        /// before the controllers are created.
        /// </summary>
        readonly DevicesFile _devices = new DevicesFile();
        readonly GameControllers _controllers = new GameControllers();

        public GameControllersTests()
        {
            // Three devices: the Driving, Gamepad and Keyboard entries of the file.
            Assert.Equal(3, _controllers.EnumerateControllers());
            _controllers.AquireAll();
        }

        public void Dispose()
        {
            _devices.Dispose();
        }

        static void AssertClick(GameControllers.ControllerClicks click, string controller, string controllerName, int group, int code, string valueName)
        {
            Assert.Equal(new Guid(controller), click.ControllerGuid);
            Assert.Equal(controllerName, click.ControllerName);
            Assert.Equal(group, click.ButtonGroup);
            Assert.Equal(code, click.ButtonCode);
            Assert.Equal(valueName, click.ButtonValueName);
        }

        [Fact]
        public void PressesOfAllControllersComeOutInOrderAndFindTheirMapping()
        {
            _devices.Input(DevicesFile.Pad, "Buttons3", 128);
            _devices.Input(DevicesFile.Keys, "PageDown", 128);
            _devices.Input(DevicesFile.Wheel, "Buttons127", 0);

            // One poll reads all three lines; the clicks then come out in the order the lines were
            // written, across three devices.
            Assert.True(_controllers.Poll(false));
            GameControllers.ControllerClicks pad = _controllers.GetControllerClick();
            AssertClick(pad, DevicesFile.Pad, "Test Pad", 0, 3, "Pressed");
            // The keyboard reports in group 2 with the key's scan code, which is 209 for PageDown.
            AssertClick(_controllers.GetControllerClick(), DevicesFile.Keys, "Keyboard", 2, 209, "Pressed");
            GameControllers.ControllerClicks wheel = _controllers.GetControllerClick();
            // Buttons127 is 127 past Buttons0, and a value of 0 names a release.
            AssertClick(wheel, DevicesFile.Wheel, "Test Wheel", 0, 127, "Released");
            Assert.Null(_controllers.GetControllerClick());

            Program.Config = new Config();
            Program.Config.ButtonMappings.Add(new ButtonMapping { ControllerID = new Guid(DevicesFile.Pad), ButtonCode = 3, ButtonValue = 128, Function = ButtonFunctionTypes.NextPage });
            Assert.Equal(ButtonFunctionTypes.NextPage, _controllers.GetFunctionFromClick(pad));
            // The wheel's click has no mapping, so it gives None.
            Assert.Equal(ButtonFunctionTypes.None, _controllers.GetFunctionFromClick(wheel));

            GameControllers.LogControllers();
            string log = File.ReadAllText("MelveRio.log");
            Assert.Contains("Controller[Driving]: Test Wheel", log);
            Assert.Contains("Controller[Gamepad]: Test Pad", log);
            Assert.Contains("Controller[Keyboard]: Keyboard", log);
        }

        [Fact]
        public void FilteredPressNeverComesOut()
        {
            // The filter covers only the press of wheel button 3 (value 128, group 0), so the
            // release appended next still comes out.
            _controllers.AddFilter(new Guid(DevicesFile.Wheel), 3, 128, 0);
            _devices.Input(DevicesFile.Wheel, "Buttons3", 128);
            _devices.Input(DevicesFile.Wheel, "Buttons3", 0);

            Assert.True(_controllers.Poll(false));
            AssertClick(_controllers.GetControllerClick(), DevicesFile.Wheel, "Test Wheel", 0, 3, "Released");
            Assert.Null(_controllers.GetControllerClick());
        }

        [Fact]
        public void HatReportsItsDirectionInGroupOne()
        {
            foreach (int value in new[] { 0, 9000, 18000, 27000, -1 })
            {
                // Hat 3's offset is 12 past hat 0, and JoystickController divides by 4, giving
                // code 3.
                _devices.Input(DevicesFile.Wheel, "PointOfViewControllers3", value);
            }

            _controllers.Poll(false);
            // Each value rounds to the nearest quarter turn: 27000 gives (27000 + 4500) / 9000 =
            // 3, which is Left, and -1 is Centred.
            foreach (string direction in new[] { "Up", "Right", "Down", "Left", "Centred" })
            {
                AssertClick(_controllers.GetControllerClick(), DevicesFile.Wheel, "Test Wheel", 1, 3, direction);
            }

            // Hat 3 up and button 3 released share code and value; only the group tells them apart.
            _devices.Input(DevicesFile.Wheel, "PointOfViewControllers3", 0);
            // Both clicks are wheel code 3 with value 0. The group-1 mapping matches the hat click
            // read first but not the button click after it.
            _devices.Input(DevicesFile.Wheel, "Buttons3", 0);
            _controllers.Poll(false);
            Program.Config = new Config();
            Program.Config.ButtonMappings.Add(new ButtonMapping { ControllerID = new Guid(DevicesFile.Wheel), ButtonGroup = 1, ButtonCode = 3, ButtonValue = 0, Function = ButtonFunctionTypes.NextPage });
            Assert.Equal(ButtonFunctionTypes.NextPage, _controllers.GetFunctionFromClick(_controllers.GetControllerClick()));
            Assert.Equal(ButtonFunctionTypes.None, _controllers.GetFunctionFromClick(_controllers.GetControllerClick()));
        }
    }
}

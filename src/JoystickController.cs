using SharpDX.DirectInput;

namespace MelveRio
{
    /// <summary>
    /// A wheel, gamepad, joystick or other game controller: buttons report in group 0, POV hats in
    /// group 1; axes and sliders are not reported.
    /// </summary>
    public class JoystickController : DirectInputController<JoystickUpdate>
    {
        static readonly string[] _povDirections = { "Up", "Right", "Down", "Left" };

        public JoystickController(DirectInput directInput, DeviceInstance deviceInstance)
            : base(deviceInstance, new Joystick(directInput, deviceInstance.InstanceGuid))
        {
        }

        protected override ControllerUpdate ToUpdate(JoystickUpdate data)
        {
            if (data.Offset >= JoystickOffset.Buttons0 && data.Offset <= JoystickOffset.Buttons127)
            {
                int button = data.Offset - JoystickOffset.Buttons0;
                return new ControllerUpdate(0, button, "Button " + button, data.Value, PressName(data.Value), data.Timestamp);
            }

            if (data.Offset >= JoystickOffset.PointOfViewControllers0 && data.Offset <= JoystickOffset.PointOfViewControllers3)
            {
                // A hat reports hundredths of a degree clockwise from up, and -1 (or 65535) when centred.
                int pov = (data.Offset - JoystickOffset.PointOfViewControllers0) / 4;
                string direction = data.Value < 0 || data.Value >= 36000 ? "Centred" : _povDirections[(data.Value + 4500) / 9000 % 4];
                return new ControllerUpdate(1, pov, "POV " + pov, data.Value, direction, data.Timestamp);
            }

            return null;
        }
    }
}

using SharpDX.DirectInput;

namespace MelveRio
{
    /// <summary>
    /// A keyboard: each key reports in group 2, its code the key's scan code.
    /// </summary>
    public class KeyboardController : DirectInputController<KeyboardUpdate>
    {
        public KeyboardController(DirectInput directInput, DeviceInstance deviceInstance)
            : base(deviceInstance, new Keyboard(directInput, deviceInstance.InstanceGuid))
        {
        }

        protected override ControllerUpdate ToUpdate(KeyboardUpdate data)
        {
            return new ControllerUpdate(2, (int)data.Key, data.Key.ToString(), data.Value, PressName(data.Value), data.Timestamp);
        }
    }
}

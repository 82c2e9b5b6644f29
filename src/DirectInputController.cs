/*
 * Wraps one DirectInput device for the controller classes. The constructor takes the device's guid
 * and product name and sets a 128-entry input buffer. Aquire and UnAquire switch acquisition and
 * log failures instead of throwing. Poll drains the device's buffered changes and hands each one
 * to the subclass's ToUpdate. It drops null results and any update that matches a filter on code,
 * value and group, and appends the rest to ButtonPresses. Filters build up through AddFilter until
 * ClearFilters empties them.
 */
using System;
using System.Collections.Generic;
using SharpDX.DirectInput;

namespace MelveRio
{
    /// <summary>
    /// What JoystickController and KeyboardController share: the device's id and name, acquiring,
    /// the filters and the list of updates that Poll fills.
    /// </summary>
    public abstract class DirectInputController<T> : IController
    {
        protected DirectInputController(DeviceInstance deviceInstance, Device<T> device)
        {
            _controllerGuid = deviceInstance.InstanceGuid;
            _controllerName = deviceInstance.ProductName;
            _device = device;
            // The buffer size is set here, before the device can be acquired, which happens only
            // through Aquire.
            _device.Properties.BufferSize = 128;
        }

        public List<ControllerUpdate> ButtonPresses { get { return _buttonPresses; } }
        public Guid ControllerGuid { get { return _controllerGuid; } }
        public string ControllerName { get { return _controllerName; } }

        public bool Aquire()
        {
            try
            {
                _device.Acquire();
                return true;
            }
            catch (Exception ex)
            {
                // Returns false instead of throwing, so a caller acquiring several devices can go
                // on after one fails.
                Log.AddLog("Controller:Aquire " + _controllerName + " Exception: ", ex);
                return false;
            }
        }

        public bool UnAquire()
        {
            try
            {
                _device.Unacquire();
                return true;
            }
            catch (Exception ex)
            {
                Log.AddLog("Controller:UnAquire " + _controllerName + " Exception: ", ex);
                return false;
            }
        }

        public void AddFilter(int rawButton, int rawValue, int rawGroup)
        {
            _filters.Add(new ControllerFilter(rawButton, rawValue, rawGroup));
        }

        public void ClearFilters()
        {
            _filters.Clear();
        }

        /// <summary>
        /// Reads the device's buffered data and adds each change that ToUpdate reports and no filter
        /// matches to ButtonPresses; returns how many were added.
        /// </summary>
        public int Poll(bool bLogUpdates)
        {
            int added = 0;
            try
            {
                _device.Poll();
                foreach (T data in _device.GetBufferedData())
                {
                    ControllerUpdate update = ToUpdate(data);
                    // A filter must match all three of code, value and group. For example, a
                    // filter (3, 128, 0) on a joystick drops button 3's press (value 128) but not
                    // its release (value 0).
                    if (update == null || _filters.Exists(f => f.RawID == update.ButtonCode && f.RawValue == update.ButtonValue && f.RawGroup == update.ButtonGroup))
                    {
                        continue;
                    }
                    if (bLogUpdates)
                    {
                        Log.AddLog("Controller[" + _controllerName + "]: " + update.ButtonName + " " + update.ButtonValueName + " (group " + update.ButtonGroup + ", code " + update.ButtonCode + ", value " + update.ButtonValue + ")");
                    }
                    _buttonPresses.Add(update);
                    added++;
                }
            }
            catch (Exception ex)
            {
                // An exception partway through keeps the updates already added, and the count
                // returned covers only those.
                Log.AddLog("Controller:Poll " + _controllerName + " Exception: ", ex);
            }
            return added;
        }

        /// <summary>
        /// Turns one change read from the device into an update, or null for one that isn't reported.
        /// </summary>
        protected abstract ControllerUpdate ToUpdate(T data);

        protected static string PressName(int value)
        {
            // Only bit 0x80 decides: 128 gives Pressed and 0 gives Released, and any value with
            // that bit set, such as 0x81, also counts as pressed.
            return (value & 0x80) != 0 ? "Pressed" : "Released";
        }

        readonly Guid _controllerGuid;
        readonly string _controllerName;
        readonly Device<T> _device;
        /// <summary>
        /// Only Poll adds to this list, and nothing in this class removes from it.
        /// </summary>
        readonly List<ControllerUpdate> _buttonPresses = new List<ControllerUpdate>();
        readonly List<ControllerFilter> _filters = new List<ControllerFilter>();
    }
}

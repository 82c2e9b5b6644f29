/*
 * Finds DirectInput devices, wraps them as controller objects and gathers their button presses
 * into one time-ordered queue. EnumerateControllers must run first to fill the controller list,
 * which acquiring, filtering and polling all walk. Each Poll moves every controller's presses into
 * the shared click list and sorts it by timestamp. GetControllerClick then takes the clicks one at
 * a time from the front, and GetFunctionFromClick matches a click against the button mappings in
 * Program.Config. LogControllers stands apart: it opens its own DirectInput instance only to write
 * device names to the log.
 */
using System;
using System.Collections.Generic;
using SharpDX.DirectInput;
using System.Windows.Forms;

namespace MelveRio
{
    public class GameControllers
    {
        public GameControllers()
        {
            // This one DirectInput instance is shared by every controller created in
            // EnumerateControllers.
            _directInput = new DirectInput();

         
        }

        /// <summary>
        /// Appends to the controller list without clearing it, so a second call adds the devices
        /// again and the returned count includes the earlier ones.
        /// </summary>
        public int EnumerateControllers()
        {

            foreach (var deviceInstance in _directInput.GetDevices(DeviceType.Driving, DeviceEnumerationFlags.AllDevices))
            {
                _controllers.Add(new JoystickController(_directInput, deviceInstance));
            }

            foreach (var deviceInstance in _directInput.GetDevices(DeviceType.Flight, DeviceEnumerationFlags.AllDevices))
            {
                _controllers.Add(new JoystickController(_directInput, deviceInstance));
            }

            foreach (var deviceInstance in _directInput.GetDevices(DeviceType.Gamepad, DeviceEnumerationFlags.AllDevices))
            {
                _controllers.Add(new JoystickController(_directInput, deviceInstance));
            }
            foreach (var deviceInstance in _directInput.GetDevices(DeviceType.Joystick, DeviceEnumerationFlags.AllDevices))
            {
                _controllers.Add(new JoystickController(_directInput, deviceInstance));
            }

            // Keyboards alone are wrapped as KeyboardController; every other enumerated type gets
            // a JoystickController.
            foreach (var deviceInstance in _directInput.GetDevices(DeviceType.Keyboard, DeviceEnumerationFlags.AllDevices))
            {
                _controllers.Add(new KeyboardController(_directInput, deviceInstance));
            }


            foreach (var deviceInstance in _directInput.GetDevices(DeviceType.FirstPerson, DeviceEnumerationFlags.AllDevices))
            {
                _controllers.Add(new JoystickController(_directInput, deviceInstance));
            }

            foreach (var deviceInstance in _directInput.GetDevices(DeviceType.ControlDevice, DeviceEnumerationFlags.AllDevices))
            {
                _controllers.Add(new JoystickController(_directInput, deviceInstance));
            }
            foreach (var deviceInstance in _directInput.GetDevices(DeviceType.Remote, DeviceEnumerationFlags.AllDevices))
            {
                _controllers.Add(new JoystickController(_directInput, deviceInstance));
            }
            foreach (var deviceInstance in _directInput.GetDevices(DeviceType.Supplemental, DeviceEnumerationFlags.AllDevices))
            {
                _controllers.Add(new JoystickController(_directInput, deviceInstance));
            }
             // Mouse, ScreenPointer and the generic Device type are not enumerated above, so those
             // devices are never wrapped, acquired or polled.
             return _controllers.Count;
        }

        public static void LogControllers()
        {
            // Declared outside the try so the finally block can dispose it even when creation or
            // enumeration throws; the null check covers a constructor that failed.
            DirectInput tempInput = null;
            try
            {
                tempInput = new DirectInput();

                Log.AddLog("Logging Controllers.. --------------------------------------------");
                foreach (var deviceInstance in tempInput.GetDevices(DeviceType.Driving, DeviceEnumerationFlags.AllDevices))
                {
                    Log.AddLog("Controller[Driving]: " + deviceInstance.ProductName  );                 
                }

                foreach (var deviceInstance in tempInput.GetDevices(DeviceType.Flight, DeviceEnumerationFlags.AllDevices))
                {
                    Log.AddLog("Controller[Flight]: " + deviceInstance.ProductName);
                }

                foreach (var deviceInstance in tempInput.GetDevices(DeviceType.Gamepad, DeviceEnumerationFlags.AllDevices))
                {
                    Log.AddLog("Controller[Gamepad]: " + deviceInstance.ProductName);
                }
                foreach (var deviceInstance in tempInput.GetDevices(DeviceType.Joystick, DeviceEnumerationFlags.AllDevices))
                {
                    Log.AddLog("Controller[Joystick]: " + deviceInstance.ProductName);
                }

                foreach (var deviceInstance in tempInput.GetDevices(DeviceType.Keyboard, DeviceEnumerationFlags.AllDevices))
                {
                    Log.AddLog("Controller[Keyboard]: " + deviceInstance.ProductName);
                }


                foreach (var deviceInstance in tempInput.GetDevices(DeviceType.ControlDevice, DeviceEnumerationFlags.AllDevices))
                {
                    Log.AddLog("Controller[ControlDevice]: " + deviceInstance.ProductName);
                }

                // The Device, Mouse and ScreenPointer entries carry a note in the log because
                // EnumerateControllers does not pick those types up.
                foreach (var deviceInstance in tempInput.GetDevices(DeviceType.Device, DeviceEnumerationFlags.AllDevices))
                {
                    Log.AddLog("Controller[Device (not aquired)]: " + deviceInstance.ProductName);
                }
                foreach (var deviceInstance in tempInput.GetDevices(DeviceType.FirstPerson, DeviceEnumerationFlags.AllDevices))
                {
                    Log.AddLog("Controller[FirstPerson]: " + deviceInstance.ProductName);
                }
                foreach (var deviceInstance in tempInput.GetDevices(DeviceType.Mouse, DeviceEnumerationFlags.AllDevices))
                {
                    Log.AddLog("Controller[Mouse (not aquired)]: " + deviceInstance.ProductName);
                }
                foreach (var deviceInstance in tempInput.GetDevices(DeviceType.Remote, DeviceEnumerationFlags.AllDevices))
                {
                    Log.AddLog("Controller[Remote]: " + deviceInstance.ProductName);
                }
                foreach (var deviceInstance in tempInput.GetDevices(DeviceType.ScreenPointer, DeviceEnumerationFlags.AllDevices))
                {
                    Log.AddLog("Controller[ScreenPointer (not aquired)]: " + deviceInstance.ProductName);
                }
                foreach (var deviceInstance in tempInput.GetDevices(DeviceType.Supplemental, DeviceEnumerationFlags.AllDevices))
                {
                    Log.AddLog("Controller[Supplemental]: " + deviceInstance.ProductName);
                }
                Log.AddLog("--------------------------------------------------------------");
            }
            catch(Exception ex)
            {
                // An exception stops logging at the failing type, so the types listed after it are
                // skipped.
                Log.AddLog("GameControllers:LogControllers Exception: ", ex);
            }
            finally
            {
                tempInput?.Dispose();
            }
        }

        /// <summary>
        /// Acquires only the first controller whose Guid matches and returns true; false means no
        /// enumerated controller has that Guid.
        /// </summary>
        public bool Aquire(Guid id)
        {
            foreach (var controller in _controllers)
            {
                if (controller.ControllerGuid == id)
                {
                    controller.Aquire();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Acquires every enumerated controller; UnAquireAll below releases them in the same order.
        /// </summary>
        public void AquireAll()
        {
            foreach (var controller in _controllers)
            {
                controller.Aquire();                
            }
        }

        public void UnAquireAll()
        {
            foreach (var controller in _controllers)
            {
                controller.UnAquire();                
            }
        }

        /// <summary>
        /// Like ClearFilters below, stops at the first matching controller and does nothing when no
        /// Guid matches.
        /// </summary>
        public void AddFilter(Guid id, int buttonCode, int buttonValue, int buttonGroup)
        {
            foreach (var controller in _controllers)
            {
                if (controller.ControllerGuid == id)
                {
                    controller.AddFilter(buttonCode, buttonValue, buttonGroup);
                    return;
                }
            }
        }

        public void ClearFilters(Guid id)
        {
            foreach (var controller in _controllers)
            {
                if (controller.ControllerGuid == id)
                {
                    controller.ClearFilters();
                    return;
                }
            }
        }

        /// <summary>
        /// The flag is passed unchanged to each controller's own Poll.
        /// </summary>
        public bool Poll(bool bLogUpdates)
        {
            foreach(var controller in _controllers )
            {
                // A controller's ButtonPresses list is read only when its Poll returns more than
                // zero.
                if(controller.Poll(bLogUpdates) > 0)
                {
                    // if we got clicks, put them into the button presses queue
                    while (controller.ButtonPresses.Count > 0)
                    {
                        // Removing from index 0 one at a time keeps each controller's presses in
                        // their original order while moving them into the shared list.
                        _clicks.Add(new ControllerClicks(controller.ControllerGuid, controller.ControllerName, controller.ButtonPresses[0]));
                        controller.ButtonPresses.RemoveAt(0);
                    }
                }
            }

            // sort the presses by timestamp..
            if (_clicks.Count > 0)
            {
                // Sorting puts the lowest timestamp first for GetControllerClick; List.Sort is not
                // stable, so presses with equal timestamps may change their relative order.
                _clicks.Sort(_clickComparer);
            }
            // Also true when clicks from earlier polls were never taken out with
            // GetControllerClick, since the list is not cleared here.
            return (_clicks.Count > 0);
        }

        /// <summary>
        /// Returns the first button press stored, Timestamp is lowest
        /// </summary>
        public ControllerClicks GetControllerClick()
        {
            // An empty queue gives null rather than an exception, so callers can loop until null.
            if(_clicks.Count == 0)
            {
                return null;
            }

            ControllerClicks returnClick = _clicks[0];
            _clicks.RemoveAt(0);
            return returnClick;

        }

        /// <summary>
        /// Looks up a mapping for a controller button press, if found returns the function
        /// </summary>
        public ButtonFunctionTypes GetFunctionFromClick(ControllerClicks click)
        {
           
            // Reads the live config on every call; the first entry matching controller, group, code
            // and value wins.
            for( int i = 0; i <Program.Config.ButtonMappings.Count; i++)
            {
                // For example, a click with group 0, code 5 and value 1 matches only a mapping
                // that holds those same three numbers and the same controller Guid; a mapping that
                // differs only in value, such as value 0 for a release, is skipped.
                if(Program.Config.ButtonMappings[i].ControllerID == click.ControllerGuid && Program.Config.ButtonMappings[i].ButtonGroup == click.ButtonGroup)
                {
                    if(Program.Config.ButtonMappings[i].ButtonCode== click.ButtonCode)
                    {
                        if (Program.Config.ButtonMappings[i].ButtonValue == click.ButtonValue)
                        {
                            return Program.Config.ButtonMappings[i].Function;
                        }
                    }
                }     
            }

            // None is returned both for a press with no mapping and when the mapping list is
            // empty.
            return ButtonFunctionTypes.None;
        }

        /// <summary>
        /// A read-only snapshot of one press: the controller's Guid and name plus the
        /// ControllerUpdate's fields copied into its own fields when Poll moves the press out of
        /// the controller.
        /// </summary>
        public class ControllerClicks
        {
            public int ButtonGroup { get { return _buttonGroup; } }
            public int ButtonCode { get { return _buttonCode; } }
            public string ButtonName { get { return _buttonName; } }
            public Guid ControllerGuid { get { return _controllerGuid; } }
            public string ControllerName { get { return _controllerName; } }
            public int ButtonValue { get { return _buttonValue; } }
            public string ButtonValueName { get { return _buttonValueName; } }
            public int TimeStamp { get { return _timestamp; } }

            public ControllerClicks(Guid controllerGuid, string controllerName, ControllerUpdate update)
            {
                _controllerGuid = controllerGuid;
                _controllerName = controllerName;
                _buttonGroup = update.ButtonGroup;
                _buttonCode = update.ButtonCode;
                _buttonName = update.ButtonName;
                _buttonValue = update.ButtonValue;
                _buttonValueName = update.ButtonValueName;
                _timestamp = update.TimeStamp;
            }

            int _buttonGroup;
            int _buttonCode;
            string _buttonName;
            int _buttonValue;
            string _buttonValueName;
            int _timestamp;
            Guid _controllerGuid;
            string _controllerName;

            public class ClickComparer : IComparer<ControllerClicks>
            {
                /// <summary>
                /// Orders by TimeStamp ascending: a stamped 100 against b stamped 250 returns -1,
                /// so a sorts first; equal stamps return 0.
                /// </summary>
                public int Compare(ControllerClicks a, ControllerClicks b)
                {
                    if (b.TimeStamp > a.TimeStamp)
                    {
                        return -1;
                    }

                    if (b.TimeStamp == a.TimeStamp)
                    {
                        return 0;
                    }

                    return 1;
                }
            }
        }


        DirectInput _directInput;
        /// <summary>
        /// Filled only by EnumerateControllers; every lookup by Guid walks it in insertion order.
        /// </summary>
        List<IController> _controllers = new List<IController>();      
        /// <summary>
        /// The queue shared by Poll and GetControllerClick, sorted after each Poll so the lowest
        /// timestamp sits at index 0.
        /// </summary>
        List<ControllerClicks> _clicks = new List<ControllerClicks>();
        /// <summary>
        /// One comparer instance reused for every sort.
        /// </summary>
        ControllerClicks.ClickComparer _clickComparer = new ControllerClicks.ClickComparer();
       
    }
}

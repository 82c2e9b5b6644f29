using System;

namespace MelveRio
{
    /// <summary>
    /// One saved binding; lookups match only ControllerID, ButtonGroup, ButtonCode and ButtonValue.
    /// </summary>
    public class ButtonMapping
    {
        public Guid ControllerID { get; set; }
        public string ControllerName { get; set; }
        public string ButtonName { get; set; }
        public int ButtonCode { get; set; }
        public int ButtonValue { get; set; }
        public string ButtonValueName { get; set; }
        public int ButtonGroup { get; set; }
        public ButtonFunctionTypes Function { get; set; }
    }
}

/*
 * Two small data holders: ControllerUpdate carries one input change with its group, code, name,
 * value, value name and timestamp, and ControllerFilter carries an id, value and group triple.
 */
namespace MelveRio
{
    public class ControllerUpdate
    {
        public int ButtonGroup { get; set; }
        public string ButtonName { get; set; }
        public int ButtonCode { get; set; }
        public int ButtonValue { get; set; }
        public string ButtonValueName { get; set; }
        /// <summary>
        /// GameControllers sorts the collected clicks by this value, lowest first.
        /// </summary>
        public int TimeStamp { get; set; }

        public ControllerUpdate( int group, int code, string name, int value, string valueName, int timestamp)
        {
            ButtonGroup = group;
            ButtonName = name;
            ButtonCode = code;
            ButtonValue = value;
            ButtonValueName = valueName;
            TimeStamp = timestamp;
        }
    }
 
    public class ControllerFilter
    {
        public int RawID { get; set; }
        public int RawValue { get; set; }
        public int RawGroup { get; set; }

        public ControllerFilter(int id, int value, int group)
        {
            RawID = id;
            RawValue = value;
            RawGroup = group;
        }
    }

}

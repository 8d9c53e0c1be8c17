/*
 * A calendar row control that exposes two buttons, for current time and time picking.
 */
using UnityEngine;
using Evrerel.Interface;

namespace Evrerel.SolarWalk {
    
    public class CalendarTodayRow : Control {
        public Button currentTimeButton;
        public Button timePickerButton;
    }
}

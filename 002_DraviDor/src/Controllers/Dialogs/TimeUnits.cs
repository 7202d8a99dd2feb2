using System;

namespace DraviDor.Controllers.Dialogs
{
    //Enum for some implementations of ITimeDialogController
    public enum TimeUnits
    {
        /// <summary>
        /// Seconds is 0 and Minutes is 1; reordering renumbers them.
        /// </summary>
        Seconds,
        Minutes
    }
}

/*
 * Lists four byte-valued modes, 0 through 3, for FPD and current switches: current off (Icp = 0),
 * inflowing current, outflowing current, and operating mode.
 */
using System.ComponentModel;

namespace TalneNex.PL1U.Device
{
    public enum FpdAndCurrentSwitchesOperatingMode : byte
    {
        [Description("Ток выключен, Icp = 0")]
        CurrentOff = 0,
        [Description("Втекающий ток")]
        IncomingCurrent = 1,
        [Description("Вытекающий ток")]
        OutgoingCurrent = 2,
        [Description("Рабочий режим")]
        OperatingMode = 3,

    }
}

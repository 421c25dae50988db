/*
 * Sorts instrument fault types into two groups. IsFatal accepts four specific values and IsWarning
 * accepts three others. Any other value, including a fault in neither list, makes both return
 * false.
 */
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Services
{
    /// <summary>
    /// InstrumentFaltHelper, 仪器故障处理帮助类
    /// </summary>
    public static class InstrumentFaltHelper
    {
        /// <summary>
        /// 是否是 fatal
        /// </summary>
        /// <param name="falt">故障类型</param>
        /// <returns>bool</returns>
        public static bool IsFatal(InstrumentFaltType falt)
        {
            // The fatal and warning sets share no value, so no fault is reported as both.
            return falt == InstrumentFaltType.EMERGENCY_STOP ||
                falt == InstrumentFaltType.HEAD_COVER_OPENED ||
                falt == InstrumentFaltType.INCORRECT_GEAR ||
                falt == InstrumentFaltType.INCORRECT_TAPEPOSITION;
        }

        /// <summary>
        /// 是否是警告
        /// </summary>
        /// <param name="falt">故障类型</param>
        /// <returns>bool</returns>
        public static bool IsWarning(InstrumentFaltType falt)
        {
            // These three faults count as warnings only; IsFatal returns false for them.
            return falt == InstrumentFaltType.LAST_SCAN_TIMEOUT ||
                falt == InstrumentFaltType.NO_GEAR_FOUND ||
                falt == InstrumentFaltType.PREV_SESSION_NOT_COMPLETE;
        }

    }
}

/*
 * Calling ProcessStartRunExperiment has no effect, as its body is empty.
 */
using PellaRa.LineGene.Commons.Log;

namespace PellaRa.LineGene.Services
{
    /// <summary>
    /// 正在运行的实验帮助类。
    /// </summary>
    public class RunningExperimentInstanceHelper
    {
        public static void ProcessStartRunExperiment()
        {

        }
    }
}

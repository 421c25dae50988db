using PellaRa.LineGene.Commons.Log;
using PellaRa.LineGene.Commons.Extensions;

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

using System;
using System.Collections.Generic;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Algorithms
{
    /// <summary>
    /// Expands a run program into its run units, in run order, and estimates run times.
    /// </summary>
    public class RunUnitExtender
    {
        // Estimated seconds to scan one channel of the plate / of the tubes.
        private const double PlateScanSecondsPerChannel = 3;
        private const double TubeScanSecondsPerChannel = 1;

        private static readonly RunUnitExtender _default = new RunUnitExtender();

        private RunUnitExtender()
        {
            OverTempSeconds = 10;
        }

        public static RunUnitExtender Default
        {
            get { return _default; }
        }

        /// <summary>
        /// Seconds allowed for the block to settle after overshooting a target temperature.
        /// </summary>
        public int OverTempSeconds { get; private set; }

        /// <summary>
        /// One unit per step and cycle of each stage (stage, then cycle, then step). A
        /// dissociation step ramps from the temperature before it to its target by StepTemp
        /// degrees, one unit per increment holding the stage's StepHoldingSeconds (the step's
        /// HoldingSeconds when that is 0).
        /// </summary>
        public static IList<RunUnitInfo> Extend(RunProgram program)
        {
            var units = new List<RunUnitInfo>();
            double temp = AppConsts.RoomTemp;
            for (int s = 0; s < program.Stages.Count; s++)
            {
                var stage = program.Stages[s];
                for (int c = 0; c < Math.Max(1, stage.CycleCount); c++)
                {
                    for (int t = 0; t < stage.Steps.Count; t++)
                    {
                        var step = stage.Steps[t];
                        if (step.IsDissociation && step.StepTemp > 0 && step.TargetTemp != temp)
                        {
                            double increment = step.TargetTemp > temp ? step.StepTemp : -step.StepTemp;
                            int count = (int)Math.Ceiling(Math.Abs(step.TargetTemp - temp) / step.StepTemp - 1e-9);
                            int holding = stage.StepHoldingSeconds > 0 ? stage.StepHoldingSeconds : step.HoldingSeconds;
                            double start = temp;
                            for (int k = 1; k <= count; k++)
                            {
                                double target = k == count ? step.TargetTemp : Math.Round(start + k * increment, 2);
                                units.Add(CreateUnit(s, t, k - 1, temp, target, step.RampRate, holding, step.IsScan));
                                temp = target;
                            }
                        }
                        else
                        {
                            units.Add(CreateUnit(s, t, c, temp, step.TargetTemp, step.RampRate, step.HoldingSeconds, step.IsScan));
                            temp = step.TargetTemp;
                        }
                    }
                }
            }
            return units;
        }

        /// <summary>
        /// Estimated seconds to run the units: each unit's ramp, hold and, when it scans, the
        /// scan of the sampled channels. The first ramp starts at the current unit's target; the
        /// hold of a unit that holds until stopped is not counted, nor anything after it.
        /// </summary>
        public static int GetTotalRunSeconds(List<RunUnitInfo> units, int samplingChannelCount, RunUnitInfo currentUnit, bool isTubeMode)
        {
            double scanSeconds = samplingChannelCount * (isTubeMode ? TubeScanSecondsPerChannel : PlateScanSecondsPerChannel);
            double seconds = 0;
            double temp = currentUnit != null ? currentUnit.TargetTemp : (units.Count > 0 ? units[0].StartTemp : 0);
            foreach (var unit in units)
            {
                if (unit.RampRate > 0)
                {
                    seconds += Math.Abs(unit.TargetTemp - temp) / unit.RampRate;
                }
                if (unit.IsInfinite)
                {
                    break;
                }
                seconds += unit.HoldingSeconds;
                if (unit.IsScan)
                {
                    seconds += scanSeconds;
                }
                temp = unit.TargetTemp;
            }
            return (int)Math.Round(seconds);
        }

        private static RunUnitInfo CreateUnit(int stage, int step, int cycle, double startTemp, double targetTemp, double rampRate, int holdingSeconds, bool isScan)
        {
            return new RunUnitInfo()
            {
                Stage = stage,
                Step = step,
                Cycle = cycle,
                StartTemp = startTemp,
                TargetTemp = targetTemp,
                RampRate = rampRate,
                RampSeconds = rampRate > 0 ? Math.Abs(targetTemp - startTemp) / rampRate : 0,
                HoldingSeconds = holdingSeconds,
                IsScan = isScan,
            };
        }
    }
}

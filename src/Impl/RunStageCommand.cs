/*
 * Splits an experiment's run program into a flat list of stage commands and maps a position in
 * that list back to the program's stage and step. GetRunStageCommands walks the stages in order: a
 * stage that is not a melt stage becomes one command carrying all its steps, and a melt stage is
 * cut at each dissociation step. Each command records the program stage it came from
 * (RunStageIndex) and the offset of its first step within that stage (BeginStepIndex).
 * ConvertStageAndStepIndex uses those two values to turn a flat command index and a step index
 * within that command into a program stage and step index. The private constructor means commands
 * come only from GetRunStageCommands.
 */
using System.Collections.Generic;
using System.Linq;
using PellaRa.LineGene.Communications.Protocols;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Services.Impl
{
    /// <summary>
    /// 由方案阶段拆分得到的一个运行命令
    /// </summary>
    public class RunStageCommand : IRunStageCommand
    {
        /// <summary>
        /// 根据实验创建命令集合
        /// </summary>
        /// <param name="exper"></param>
        /// <returns></returns>
        public static IList<RunStageCommand> GetRunStageCommands(Experiment exper)
        {
            // Each program stage yields one command, except dissociation stages. Those are split
            // into a leading PCR command, one command per dissociation step, and a trailing scan
            // command.
            var list = new List<RunStageCommand>();
            foreach (var stage in exper.RunInfo.Program.Stages)
            {
                // The command is added to the list before its fields are set, so list.Count - 1
                // below is this command's own position.
                var command = new RunStageCommand();
                list.Add(command);

                command.RunStage = stage;
                command.RunStageIndex = (byte)exper.RunInfo.Program.Stages.IndexOf(stage);
                command.BeginStepIndex = 0;
                // The experiment's purpose takes precedence over the stage type in choosing the
                // run mode.
                if (ExperimentPurpose.IsBaselineMeasurement(exper))
                {
                    command.RunMode = RunMode.Measure;
                }
                else if (ExperimentPurpose.IsWellCalMeasurement(exper))
                {
                    command.RunMode = RunMode.MeasureWellCal;
                }
                else if (ExperimentPurpose.IsCrosstalkCorrectionParameterMeasurement(exper))
                {
                    command.RunMode = RunMode.Scan;
                }
                else if (ExperimentPurpose.IsCrosstalkGainParameterMeasurement(exper))
                {
                    command.RunMode = RunMode.ScanCrosstalkGain;
                }
                else if (ExperimentPurpose.IsProportionMeasurement(exper))
                {
                    command.RunMode = RunMode.ScanFlrProportion;
                }
                else if (stage.StageType == RunStageType.Final || stage.StageType == RunStageType.Quantification)
                {
                    command.RunMode = RunMode.Scan;
                }
                else if (stage.StageType == RunStageType.Melt)
                {
                    command.RunMode = RunMode.Dissociation;
                }
                else if (stage.StageType == RunStageType.End)
                {
                    command.RunMode = RunMode.OpenLid;
                }
                else
                {
                    command.RunMode = RunMode.None;
                }
                // StageIndex is the command's position in the flat list, not the program stage
                // index, and it is truncated to a byte.
                command.StageIndex = (byte)(list.Count - 1);

                if (stage.StageType != RunStageType.Melt)
                {
                    //复核曲线必定是PCR阶段/Tm阶段，所以需要设置命令参数：所有步数转为一个命令
                    command.Steps = stage.Steps;
                    continue;
                }

                //获取离解阶段所有离解步骤的位置index
                byte prevIndex = 0, index = 0;
                // Worked example, melt stage steps [A, B, D, E] with only D a dissociation step.
                // At index 2, [A, B] becomes a Scan command with BeginStepIndex 0. Then a
                // Dissociation command starting at step 2 gets a clone of D whose start
                // temperature is B's TargetTemp. After the loop, a trailing Scan command starting
                // at step 2 gets [D with scanning off, E].
                for (; index < stage.Steps.Count; index++)
                {
                    if (stage.Steps[index].IsDissociation)
                    {
                        RunStep firstDissociationStep = null;

                        // Steps before this dissociation step go into the current command, which
                        // becomes a Scan. A new Dissociation command then starts at this step's
                        // index.
                        if (index > prevIndex)
                        {
                            //先拆分PCR和离解为两个命令
                            var collection = new RunStepCollection();
                            // Copies the original steps from prevIndex up to the step before this
                            // dissociation step; for the first dissociation step, prevIndex is 0.
                            for (var i = prevIndex; i < index; i++)
                            {
                                collection.Add(stage.Steps[i]);
                            }
                            command.Steps = collection;
                            command.RunMode = RunMode.Scan;

                            // StageIndex is set to list.Count before the Add, which equals the new
                            // command's position. The new command keeps the same program stage and
                            // stage index as the command it follows.
                            command = new RunStageCommand { RunStage = command.RunStage, RunStageIndex = command.RunStageIndex, BeginStepIndex = index, RunMode = RunMode.Dissociation, StageIndex = (byte)list.Count };
                            list.Add(command);
                        }

                        // The dissociation step is cloned so the program's own step is not
                        // altered. Its start temperature comes from the last step of the command
                        // two back, or room temperature if there is none.
                        firstDissociationStep = stage.Steps[index].DeepClone();
                        if (list.Count >= 2)
                        {
                            // list[list.Count - 2] is the command just before the dissociation
                            // command. When the dissociation step is first in its stage, that is
                            // the last command of the previous program stage.
                            firstDissociationStep.ExtionTargetTemp = list[list.Count - 2].Steps.Last().TargetTemp;
                        }
                        else
                        {
                            firstDissociationStep.ExtionTargetTemp = AppConsts.RoomTemp;
                        }
                        // The hold time is taken from the stage's StepHoldingSeconds rather than
                        // from the step itself.
                        firstDissociationStep.HoldingSeconds = stage.StepHoldingSeconds;
                        command.Steps = new RunStepCollection();
                        command.Steps.Add(firstDissociationStep);
                        prevIndex = index;
                    }
                }

                //最后一段离解的后面可能还有降温
                command = new RunStageCommand { RunStage = command.RunStage, RunStageIndex = command.RunStageIndex, BeginStepIndex = prevIndex, RunMode = RunMode.Scan, StageIndex = (byte)list.Count };
                command.Steps = new RunStepCollection();
                // index has reached the step count here, so the trailing command covers every step
                // from the last dissociation step to the end of the stage.
                for (var i = prevIndex; i < index; i++)
                {
                    // Each step is cloned so that clearing IsScan leaves the program's own steps
                    // unchanged.
                    var step = stage.Steps[i].DeepClone();
                    if (step.IsDissociation)
                    {
                        step.IsScan = false;
                    }
                    command.Steps.Add(step);
                }
                list.Add(command);
            }
            return list;
        }

        /// <summary>
        /// 转换为阶段编号。如果不能转换，则ref值为255。
        /// </summary>
        /// <param name="commands"></param>
        /// <param name="stageIndex"></param>
        /// <param name="stepIndex"></param>
        public static void ConvertStageAndStepIndex(IEnumerable<RunStageCommand> commands, ref byte stageIndex, ref byte stepIndex)
        {
            // Relies on the commands being in ascending StageIndex order, as GetRunStageCommands
            // produces them. If the list ends without a match or a larger StageIndex, both ref
            // values stay as they were.
            foreach (var command in commands)
            {
                // Passing a command with a larger StageIndex means no command has the requested
                // index.
                if (command.StageIndex > stageIndex)
                {
                    stageIndex = byte.MaxValue;
                    stepIndex = byte.MaxValue;
                    break;
                }
                if (command.StageIndex == stageIndex)
                {
                    stageIndex = command.RunStageIndex;
                    // Example: for the trailing command above, input step 1 gives BeginStepIndex 2
                    // + 1 = 3, which is step E of the program stage.
                    stepIndex = (byte)(command.BeginStepIndex + stepIndex);
                    break;
                }
            }
        }

        private RunStageCommand()
        {
        }

        public RunStage RunStage
        {
            get;
            private set;
        }

        public byte RunStageIndex
        {
            get;
            private set;
        }

        public byte BeginStepIndex
        {
            get;
            private set;
        }

        public int CycleCount
        {
            get
            {
                // Every command split from one melt stage reports that stage's cycle count.
                return RunStage.CycleCount;
            }
        }

        public RunMode RunMode
        {
            get;
            private set;
        }

        public byte StageIndex
        {
            get;
            private set;
        }

        public RunStepCollection Steps
        {
            get;
            private set;
        }
    }
}

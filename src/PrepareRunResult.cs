/*
 * Carries the outcome of pre-run checks: whether the run may go ahead and any messages to show.
 * Messages stays null when none are given or the array is empty.
 */
namespace PellaRa.LineGene.Services
{
    /// <summary>
    /// 运行实验前，一些准备工作的结果类
    /// </summary>
    public class PrepareRunResult
    {
        /// <summary>
        /// 提示信息。
        /// </summary>
        public string[] Messages { get; private set; }
        /// <summary>
        /// 能否运行
        /// </summary>
        public bool CanRun { get; private set; }

        public PrepareRunResult(bool canRun, string[] messages = null)
        {
            if (messages != null && messages.Length > 0)
            {
                Messages = messages;
            }
            this.CanRun = canRun;
        }

        /// <summary>
        /// A single error message always means the run cannot go ahead.
        /// </summary>
        public PrepareRunResult(string errorMessage)
        {
            Messages = new[] { errorMessage };
            CanRun = false;
        }
    }
}

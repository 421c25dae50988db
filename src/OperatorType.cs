namespace PellaRa.LineGene.Services
{
    /// <summary>
    /// Operation kinds written to the log; the numeric values are explicit, so keep them fixed when
    /// adding members.
    /// </summary>
    public enum OperatorType
    {
        /// <summary>
        /// No operation kind set.
        /// </summary>
        None = 0,

        /// <summary>
        /// 用户登入
        /// </summary>
        UserLogin = 1,

        /// <summary>
        /// 用户登出
        /// </summary>
        UserLogout = 2,

        /// <summary>
        /// 实验模版创建
        /// </summary>
        ExperCreate = 3,

        /// <summary>
        /// 实验运行
        /// </summary>
        ExperRun = 4,

        /// <summary>
        /// 实验保存
        /// </summary>
        ExperSave = 5,

        /// <summary>
        /// 数据导出
        /// </summary>
        DataExport = 6,

        /// <summary>
        /// 系统
        /// </summary>
        System = 7,
    }
}

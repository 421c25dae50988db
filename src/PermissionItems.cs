using System;

namespace PellaRa.LineGene.Services
{
    /// <summary>
    /// Bit flags stored in a long; None is 0x1, not 0, so a mask with no bits set differs from
    /// None.
    /// </summary>
    [Flags]//所有权限项
    public enum PermissionItems : long
    {
        /// <summary>
        /// Occupies its own bit like every other member.
        /// </summary>
        None = 0x1,        //无权限
        /// <summary>
        /// Experiment permission bit.
        /// </summary>
        Experiment = 0x2,     //实验
        /// <summary>
        /// Data export permission bit.
        /// </summary>
        DataExport = 0x4,     //数据导出
        /// <summary>
        /// Log permission bit.
        /// </summary>
        Log = 0x8,           //日志
        /// <summary>
        /// System permission bit; Experiment | System is 0x12.
        /// </summary>
        System = 0x10,          //系统
    }
}

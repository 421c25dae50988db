
namespace PellaRa.LineGene.Services
{
    /// <summary>
    /// 子线程中保存用户信息对象
    /// 用户名
    /// 密码
    /// 用户权限等级类型
    /// </summary>
    public class AppUserCondQuery
    {
        #region public Properties

        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        public string PassWord { get; set; }

        /// <summary>
        /// 用户权限级别
        /// 0为系统管理员
        /// 1为实验人员
        /// 2为审核人员
        /// </summary>
        public string UserType { get; set; }

        /// <summary>
        /// 用户信息是否或有条件语句
        /// </summary>
        public bool HasCondition { get; set; }
        #endregion      

    }
}

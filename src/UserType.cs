namespace PellaRa.LineGene.Services
{
    /// <summary>
    /// User roles, with explicit values from Root 0 to normal 2.
    /// </summary>
    public enum UserType
    {
        /// <summary>
        /// Root用户
        /// </summary>
        RootUser = 0,
        /// <summary>
        /// 管理员用户
        /// </summary>
        AdminUser = 1,
        /// <summary>
        /// 普通用户
        /// </summary>
        NormUser = 2
    }
}

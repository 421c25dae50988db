namespace PellaRa.LineGene.Services
{
    /// <summary>
    /// 登录结果类型
    /// </summary>
    public enum LoginResult
    {
        /// <summary>
        /// 正在登录中,请稍候...
        /// </summary>
        NONE, 

        /// <summary>
        /// 登录成功
        /// </summary>
	    SUCCESS,

        /// <summary>
        /// 登录失败
        /// </summary>
	    FAIL,

        /// <summary>
        /// 用户被禁用
        /// </summary>
	    DISABLED
    }
}

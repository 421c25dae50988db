namespace PellaRa.LineGene.Services
{
    /// <summary>
    /// Whether a user is remembered, as 0 or 1.
    /// </summary>
    public enum UserRemembered
    {
        /// <summary>
        /// 不记住
        /// </summary>
        UnRemember = 0,
        /// <summary>
        /// 记住
        /// </summary>
        IsRemember = 1,
    }
}

namespace PellaRa.LineGene.Services
{
    /// <summary>
    /// Whether a user is disabled, as 0 or 1.
    /// </summary>
    public enum UserDisabled
    {
        /// <summary>
        /// 不禁用
        /// </summary>
        UnDisabled = 0,
        /// <summary>
        /// 禁用
        /// </summary>
        Disabled = 1,
    }
}

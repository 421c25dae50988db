namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// The answer of the instrument to a user login; the instrument's codes, plus ComFail when no
    /// answer came.
    /// </summary>
    public enum UpperLoginResult
    {
        Success = 0,

        /// <summary>
        /// The login request failed to communicate.
        /// </summary>
        ComFail = -1,
    }
}

/*
 * Read-only user settings: an archive directory, a scan method, and string lookup by key.
 */
namespace PellaRa.LineGene.Services.Configs
{
    public interface IUserConfig
    {
        string ExperimentArchivedDirectory { get; }
        string ScanMethod { get; }

        string GetValue(string key);
    }
}

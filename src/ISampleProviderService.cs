/*
 * Looks up a sample by its ID and returns its fields as a string-to-string dictionary.
 */
using System;
using System.Collections.Generic;

namespace PellaRa.LineGene.Services
{
    public interface ISampleProviderService
    {
        Dictionary<String, String> GetSample(string sampleId);
    }
}

/*
 * Enumerates two detector kinds, SNP and IC, within the custom report namespace.
 */
namespace PellaRa.LineGene.Services.CustomReport201604
{
    public enum CrDetectorType
    {
        SNP,
        IC
    }
}

/*
 * Flag set choosing what an imported file sets up; each value is a distinct bit, so Target | Plate
 * gives 0x5.
 */
using System;
using System.Windows.Forms;

namespace PellaRa.LineGene.Services
{
    [Flags]
    public enum ImportFileSetupOptions
    {
        //sample and assay
        Target = 0x1,
        Sample = 0x2,

        //experiment
        Plate = 0x4,
        Program = 0x8,
    }
}

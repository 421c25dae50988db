/*
 * Implemented by types that can report a theme name as a string.
 */
using System;

namespace PellaRa.LineGene.Services
{
    public interface IThemeNamable
    {
        String GetThemeName();
    }
}

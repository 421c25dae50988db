/*
 * Turns a COM exception whose message contains "80040154" into an ApplicationException carrying
 * the localized Excel-not-installed message. Any other exception is returned unchanged, as the
 * same object, for the caller to throw.
 */
using System;
using System.Runtime.InteropServices;

namespace PellaRa.LineGene.Services
{
    public static class ExcelExceptionHelper
    {
        public static Exception Wrap(COMException ex)
        {
            if (ex.Message.IndexOf("80040154") >= 0)
            {
                return new ApplicationException(I18nHelper.GetMessage("ExcelNotInstalled"));
            }
            return ex;
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using PellaRa.LineGene.Services;

namespace PellaRa.LineGene.Services.Tests
{
    /// <summary>
    /// Points the library at one temporary work root for the whole test run and hands in what a
    /// caller hands in: a message box that records what it is asked, and the theme.
    /// </summary>
    internal static class TestEnvironment
    {
        public static readonly RecordingMsgBox MsgBox = new RecordingMsgBox();

        public static readonly string WorkRoot = Init();

        private static string Init()
        {
            var root = Path.Combine(Path.GetTempPath(), "linegene-tests-" + Guid.NewGuid().ToString("N"));
            AppHelper.Initialize(root);
            MsgBoxHelper.MsgBox = MsgBox;
            AppHelper.CurrentTheme = new PlainTheme();
            return root;
        }

        public static void Ensure()
        {
            if (WorkRoot == null) throw new InvalidOperationException();
        }

        public static string NewName(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
        }
    }

    internal class PlainTheme : IThemeNamable
    {
        public string GetThemeName()
        {
            return "default";
        }
    }

    internal class RecordingMsgBox : MsgBox
    {
        public readonly List<string> Errors = new List<string>();

        public MsgBoxResult Answer = MsgBoxResult.Yes;

        public override void ShowError(string message)
        {
            Errors.Add(message);
        }

        public override MsgBoxResult ShowYesNo(string message)
        {
            return Answer;
        }
    }
}

using System.Windows.Forms;

namespace PellaRa.LineGene.Services
{
    public enum MsgBoxResult
    {
        Yes,
        No
    }

    /// <summary>
    /// Shows messages to the user. The default shows WinForms message boxes; a caller hands in
    /// its own by setting MsgBoxHelper.MsgBox.
    /// </summary>
    public class MsgBox
    {
        public virtual void ShowError(string message)
        {
            MessageBox.Show(message, "", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public virtual MsgBoxResult ShowYesNo(string message)
        {
            return MessageBox.Show(message, "", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes
                ? MsgBoxResult.Yes : MsgBoxResult.No;
        }
    }

    public static class MsgBoxHelper
    {
        private static MsgBox _msgBox = new MsgBox();

        public static MsgBox MsgBox
        {
            get { return _msgBox; }
            set { _msgBox = value ?? new MsgBox(); }
        }
    }
}

/*
 * Builds a fixed-size modal notice with one label and two buttons. ShowAndReturn turns the button
 * the user picks into a bool.
 */
using System.Drawing;
using System.Windows.Forms;

namespace NordeZo
{
    /// <summary>
    /// Copyright notice shown before a download.
    /// </summary>
    class FormCopyright : Form
    {
        public FormCopyright()
        {
            Text = "저작권 안내";
            ClientSize = new Size(360, 120);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = MinimizeBox = false;

            Label notice = new Label();
            notice.Text = "다운로드한 동영상은 개인적인 용도로만 사용할 수 있으며, 저작권은 원저작자에게 있습니다. 동의하십니까?";
            notice.SetBounds(12, 12, 336, 60);
            Controls.Add(notice);

            Button agree = new Button();
            agree.Text = "동의";
            // With DialogResult set, a click on this button closes the dialog with OK and needs no
            // Click handler. AcceptButton also maps the Enter key to it.
            agree.DialogResult = DialogResult.OK;
            agree.SetBounds(192, 84, 75, 25);
            Controls.Add(agree);
            AcceptButton = agree;

            Button cancel = new Button();
            cancel.Text = "취소";
            // Cancel is also the result when the dialog is closed by its close box or the Escape
            // key, so those count as not agreeing.
            cancel.DialogResult = DialogResult.Cancel;
            cancel.SetBounds(273, 84, 75, 25);
            Controls.Add(cancel);
            CancelButton = cancel;
        }

        /// <summary>
        /// Shows the notice modally; true only when the user agrees.
        /// </summary>
        public bool ShowAndReturn()
        {
            return ShowDialog() == DialogResult.OK;
        }
    }
}

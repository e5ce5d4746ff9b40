/*
 * Builds a small fixed-border dialog whose only content is a label filling the whole window.
 */
using System.Windows.Forms;

namespace FactoryApplication
{
    public class LoadingDialog : Form
    {
        public LoadingDialog()
        {
            Text = "请稍候";
            Size = new System.Drawing.Size(200, 100);
            var loadingLabel = new Label
            {
                Text = "正在扫描设备...",
                Dock = DockStyle.Fill
            };
            Controls.Add(loadingLabel);
            // Centring over the parent applies when the dialog is opened with ShowDialog.
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
        }
    }
}

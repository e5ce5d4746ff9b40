using System.Windows.Forms;

namespace UserApplication
{
    /// <summary>
    /// The register table: one row per register in SerialTool.configList, one column per Config
    /// property in order, so column 6 is Highh and 12 is Lowl; the EmptyN columns are blank
    /// spacers. The grid is static: the NormalForm that is shown owns it, and the ones each page
    /// and each read create mark and clear its cells through the type.
    /// </summary>
    public class NormalForm : Form
    {
        public static DataGridView dataGridView1;

        public NormalForm()
        {
            // CommonComponent parses these words, so an empty list gets zero words.
            if (SerialTool.configList.Count == 0)
            {
                for (int i = 0; i < SerialTool.ConfigNames.Length; i++)
                {
                    SerialTool.configList.Add(new Config
                    {
                        Name = SerialTool.ConfigNames[i],
                        Address = SerialTool.addrs[i],
                        Total = "0x00000000",
                        Highh = "0x00",
                        Highl = "0x00",
                        Lowh = "0x00",
                        Lowl = "0x00"
                    });
                }
            }
            FormBorderStyle = FormBorderStyle.None;
            // The grid is built only when this form is shown.
            Load += NormalForm_Load;
        }

        private void NormalForm_Load(object sender, System.EventArgs e)
        {
            dataGridView1 = new DataGridView
            {
                Dock = DockStyle.Fill,
                ReadOnly = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                RowHeadersVisible = false,
                AutoGenerateColumns = false
            };
            foreach (var property in typeof(Config).GetProperties())
            {
                bool spacer = property.Name.StartsWith("Empty");
                dataGridView1.Columns.Add(new DataGridViewTextBoxColumn
                {
                    DataPropertyName = property.Name,
                    HeaderText = spacer ? "" : property.Name,
                    Width = spacer ? 8 : property.Name == "Name" ? 130 : property.Name == "Total" ? 90 : 60
                });
            }
            dataGridView1.DataSource = SerialTool.configList;
            Controls.Add(dataGridView1);
        }

        /// <summary>
        /// Shows the row's new values and marks the changed cell.
        /// </summary>
        public void RowLoadData(int row, int col)
        {
            SerialTool.configList.ResetItem(row);
            if (dataGridView1 != null)
            {
                dataGridView1.Rows[row].Cells[col].Style.BackColor = Color.Yellow;
            }
        }

        /// <summary>
        /// Shows the values the device reported and clears the marks.
        /// </summary>
        public void ResetCellBackgrounds()
        {
            SerialTool.configList.ResetBindings();
            if (dataGridView1 == null) return;
            foreach (DataGridViewRow row in dataGridView1.Rows)
            {
                foreach (DataGridViewCell cell in row.Cells)
                {
                    cell.Style.BackColor = Color.Empty;
                }
            }
        }
    }
}

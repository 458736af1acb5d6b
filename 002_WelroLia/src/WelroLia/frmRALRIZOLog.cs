/*
 * Records a manual repair fix. On load it fills in the SKN and product name from MySystemInfo. On
 * Save it reduces the caller's DataTable to one row built from the form fields and writes that row
 * to a dated text file in a shared log folder, then closes. The table passed to the constructor is
 * changed in place, so the caller sees the new row afterwards.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace WelroLia
{
    public partial class frmRALRIZOLog : Form
    {
        private DataTable table;
        public frmRALRIZOLog(DataTable data)
        {
            InitializeComponent();
            table = data;
        }

        private void frmRALRIZOLog_Load(object sender, EventArgs e)
        {

        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void SetRowFromForm()
        {
            table.Clear();
            // Rows.Add throws if the table has fewer than ten columns, so column order must match
            // these values. Issue and root codes are joined with a hyphen, so "12" and "7" become
            // "12-7".
            table.Rows.Add(DateTime.Now.ToString("dd-MMM-yyyy"), DateTime.Now.ToString("HH:mm:ss"), tboxCompany.Text, tboxDescription.Text, tboxError.Text, tboxSKN.Text, String.Concat(tboxIssueCode.Text, "-", tboxRootCode.Text),  dtArrival.Value.ToString("dd-MMM-yyyy"), dtArrival.Value.ToString("HH:mm:ss"), tboxMALLoan.Text);
        }

        private void frmRALRIZOLog_Load_1(object sender, EventArgs e)
        {
            tboxSKN.Text = MySystemInfo.Instance.SKN;
            tboxProductName.Text = MySystemInfo.Instance.ProductName;
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                this.ValidateChildren();

                // The file is named by calendar day. Each save is appended, so fixes saved earlier
                // the same day stay in it.
                string log = Path.Combine(ToolFrameworkPackage.Settings.Current.RepairLogFolder, String.Concat(DateTime.Now.ToString("dd-MMM-yyyy"), "_manual_fix_log.txt"));
                using (System.IO.StreamWriter file = new System.IO.StreamWriter(log, true))
                {
                    file.WriteLine("ROOT_CAUSE_CODES_VARIABLE_CSV_INPUT,1,OF");
                    this.SetRowFromForm();
                    foreach (DataRow dr in table.Rows)
                    {
                        var line = "";
                        for (int i = 0; i < table.Columns.Count; i++)
                        {
                            // Each value is quoted and followed by a comma and line break, so a row
                            // becomes one value per line, and WriteLine adds an empty line after it.
                            line = String.Concat(line, "\"", dr[i], "\", \r\n");
                        }
                        file.WriteLine(line);
                    }

                    file.Close();
                }

                this.Close();
            }
            catch (Exception ex)
            {
                // Any failure, such as an unreachable share, only shows this message and leaves
                // the form open for another try.
                MessageBox.Show("There was an error writing the log.", "Failed to write", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
          


        }


    }
}

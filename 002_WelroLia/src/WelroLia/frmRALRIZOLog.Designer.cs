namespace WelroLia
{
    partial class frmRALRIZOLog
    {
        private System.Windows.Forms.TextBox tboxCompany;
        private System.Windows.Forms.TextBox tboxDescription;
        private System.Windows.Forms.TextBox tboxError;
        private System.Windows.Forms.TextBox tboxSKN;
        private System.Windows.Forms.TextBox tboxProductName;
        private System.Windows.Forms.TextBox tboxIssueCode;
        private System.Windows.Forms.TextBox tboxRootCode;
        private System.Windows.Forms.TextBox tboxMALLoan;
        private System.Windows.Forms.DateTimePicker dtArrival;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Button btnCancel;

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.tboxCompany = new System.Windows.Forms.TextBox { Name = "tboxCompany", Location = new System.Drawing.Point(130, 12), Width = 220 };
            this.Controls.Add(new System.Windows.Forms.Label { Text = "Company", Location = new System.Drawing.Point(12, 15), AutoSize = true });
            this.Controls.Add(this.tboxCompany);
            this.tboxDescription = new System.Windows.Forms.TextBox { Name = "tboxDescription", Location = new System.Drawing.Point(130, 42), Width = 220 };
            this.Controls.Add(new System.Windows.Forms.Label { Text = "Description", Location = new System.Drawing.Point(12, 45), AutoSize = true });
            this.Controls.Add(this.tboxDescription);
            this.tboxError = new System.Windows.Forms.TextBox { Name = "tboxError", Location = new System.Drawing.Point(130, 72), Width = 220 };
            this.Controls.Add(new System.Windows.Forms.Label { Text = "Error", Location = new System.Drawing.Point(12, 75), AutoSize = true });
            this.Controls.Add(this.tboxError);
            this.tboxSKN = new System.Windows.Forms.TextBox { Name = "tboxSKN", Location = new System.Drawing.Point(130, 102), Width = 220 };
            this.Controls.Add(new System.Windows.Forms.Label { Text = "SKN", Location = new System.Drawing.Point(12, 105), AutoSize = true });
            this.Controls.Add(this.tboxSKN);
            this.tboxProductName = new System.Windows.Forms.TextBox { Name = "tboxProductName", Location = new System.Drawing.Point(130, 132), Width = 220 };
            this.Controls.Add(new System.Windows.Forms.Label { Text = "Product name", Location = new System.Drawing.Point(12, 135), AutoSize = true });
            this.Controls.Add(this.tboxProductName);
            this.tboxIssueCode = new System.Windows.Forms.TextBox { Name = "tboxIssueCode", Location = new System.Drawing.Point(130, 162), Width = 220 };
            this.Controls.Add(new System.Windows.Forms.Label { Text = "Issue code", Location = new System.Drawing.Point(12, 165), AutoSize = true });
            this.Controls.Add(this.tboxIssueCode);
            this.tboxRootCode = new System.Windows.Forms.TextBox { Name = "tboxRootCode", Location = new System.Drawing.Point(130, 192), Width = 220 };
            this.Controls.Add(new System.Windows.Forms.Label { Text = "Root code", Location = new System.Drawing.Point(12, 195), AutoSize = true });
            this.Controls.Add(this.tboxRootCode);
            this.tboxMALLoan = new System.Windows.Forms.TextBox { Name = "tboxMALLoan", Location = new System.Drawing.Point(130, 222), Width = 220 };
            this.Controls.Add(new System.Windows.Forms.Label { Text = "MAL loan", Location = new System.Drawing.Point(12, 225), AutoSize = true });
            this.Controls.Add(this.tboxMALLoan);
            this.dtArrival = new System.Windows.Forms.DateTimePicker { Name = "dtArrival", Location = new System.Drawing.Point(130, 252), Width = 220,
                Format = System.Windows.Forms.DateTimePickerFormat.Custom, CustomFormat = "dd-MMM-yyyy hh:mm:ss" };
            this.Controls.Add(new System.Windows.Forms.Label { Text = "Arrival", Location = new System.Drawing.Point(12, 255), AutoSize = true });
            this.Controls.Add(this.dtArrival);
            this.btnSave = new System.Windows.Forms.Button { Name = "btnSave", Text = "Save", Location = new System.Drawing.Point(194, 292) };
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            this.btnCancel = new System.Windows.Forms.Button { Name = "btnCancel", Text = "Cancel", Location = new System.Drawing.Point(275, 292) };
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnCancel);
            this.AcceptButton = this.btnSave;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(370, 332);
            this.Name = "frmRALRIZOLog";
            this.Text = "Manual Fix Log";
            this.Load += new System.EventHandler(this.frmRALRIZOLog_Load_1);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

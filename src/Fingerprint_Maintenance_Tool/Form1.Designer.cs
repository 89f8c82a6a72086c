namespace Fingerprint_Maintenance_Tool
{
    partial class Form1
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.Windows.Forms.Button btnSelectAll;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.btnConnect = new System.Windows.Forms.Button();
            this.lblUDLLabel = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.btnFindFPXMLFiles = new System.Windows.Forms.Button();
            this.lblFingerprintDirectoryLabel = new System.Windows.Forms.Label();
            this.lblBackupDirectoryLabel = new System.Windows.Forms.Label();
            this.lvDisplay = new System.Windows.Forms.ListView();
            this.btnDeleteSelected = new System.Windows.Forms.Button();
            this.btnAddSelected = new System.Windows.Forms.Button();
            this.lblStatus = new System.Windows.Forms.Label();
            this.lblSetupDCOLabel = new System.Windows.Forms.Label();
            this.lblFingerprintDatabase = new System.Windows.Forms.Label();
            this.lblFingerprintDirectory = new System.Windows.Forms.Label();
            this.lblBackupDirectory = new System.Windows.Forms.Label();
            this.lblSetupDCO = new System.Windows.Forms.Label();
            this.panelBackdrop = new System.Windows.Forms.Panel();
            this.lblStatusLabel = new System.Windows.Forms.Label();
            this.lblCurrentDirectory = new System.Windows.Forms.Label();
            this.lblFMTBackupDirectory = new System.Windows.Forms.Label();
            this.btnFindOrphans = new System.Windows.Forms.Button();
            this.lblMode = new System.Windows.Forms.Label();
            this.btnAnalyze = new System.Windows.Forms.Button();
            this.comboboxSortBy = new System.Windows.Forms.ComboBox();
            this.btnExport = new System.Windows.Forms.Button();
            this.lblSortBy = new System.Windows.Forms.Label();
            this.btnDCOToFPXML = new System.Windows.Forms.Button();
            btnSelectAll = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panelBackdrop.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnSelectAll
            // 
            resources.ApplyResources(btnSelectAll, "btnSelectAll");
            btnSelectAll.Name = "btnSelectAll";
            btnSelectAll.UseVisualStyleBackColor = true;
            btnSelectAll.Click += new System.EventHandler(this.btnSelectAll_Click);
            // 
            // btnConnect
            // 
            resources.ApplyResources(this.btnConnect, "btnConnect");
            this.btnConnect.Name = "btnConnect";
            this.btnConnect.TabStop = false;
            this.btnConnect.UseVisualStyleBackColor = true;
            this.btnConnect.Click += new System.EventHandler(this.btnConnect_Click);
            // 
            // lblUDLLabel
            // 
            resources.ApplyResources(this.lblUDLLabel, "lblUDLLabel");
            this.lblUDLLabel.BackColor = System.Drawing.Color.Transparent;
            this.lblUDLLabel.ForeColor = System.Drawing.Color.Blue;
            this.lblUDLLabel.Name = "lblUDLLabel";
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // btnFindFPXMLFiles
            // 
            resources.ApplyResources(this.btnFindFPXMLFiles, "btnFindFPXMLFiles");
            this.btnFindFPXMLFiles.Name = "btnFindFPXMLFiles";
            this.btnFindFPXMLFiles.UseVisualStyleBackColor = true;
            this.btnFindFPXMLFiles.Click += new System.EventHandler(this.btnFindFPXMLFiles_Click);
            this.btnFindFPXMLFiles.Enter += new System.EventHandler(this.btnFindFPXMLFiles_Enter);
            // 
            // lblFingerprintDirectoryLabel
            // 
            resources.ApplyResources(this.lblFingerprintDirectoryLabel, "lblFingerprintDirectoryLabel");
            this.lblFingerprintDirectoryLabel.BackColor = System.Drawing.Color.Transparent;
            this.lblFingerprintDirectoryLabel.ForeColor = System.Drawing.Color.Blue;
            this.lblFingerprintDirectoryLabel.Name = "lblFingerprintDirectoryLabel";
            // 
            // lblBackupDirectoryLabel
            // 
            resources.ApplyResources(this.lblBackupDirectoryLabel, "lblBackupDirectoryLabel");
            this.lblBackupDirectoryLabel.BackColor = System.Drawing.Color.Transparent;
            this.lblBackupDirectoryLabel.ForeColor = System.Drawing.Color.Blue;
            this.lblBackupDirectoryLabel.Name = "lblBackupDirectoryLabel";
            // 
            // lvDisplay
            // 
            this.lvDisplay.AutoArrange = false;
            this.lvDisplay.BackColor = System.Drawing.Color.WhiteSmoke;
            this.lvDisplay.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.lvDisplay, "lvDisplay");
            this.lvDisplay.ForeColor = System.Drawing.Color.Blue;
            this.lvDisplay.FullRowSelect = true;
            this.lvDisplay.GridLines = true;
            this.lvDisplay.Name = "lvDisplay";
            this.lvDisplay.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.lvDisplay.TabStop = false;
            this.lvDisplay.UseCompatibleStateImageBehavior = false;
            this.lvDisplay.View = System.Windows.Forms.View.Details;
            this.lvDisplay.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lvDisplay_ColumnClick);
            // 
            // btnDeleteSelected
            // 
            resources.ApplyResources(this.btnDeleteSelected, "btnDeleteSelected");
            this.btnDeleteSelected.Name = "btnDeleteSelected";
            this.btnDeleteSelected.UseVisualStyleBackColor = true;
            this.btnDeleteSelected.Click += new System.EventHandler(this.btnDeleteSelected_Click);
            // 
            // btnAddSelected
            // 
            resources.ApplyResources(this.btnAddSelected, "btnAddSelected");
            this.btnAddSelected.Name = "btnAddSelected";
            this.btnAddSelected.UseVisualStyleBackColor = true;
            this.btnAddSelected.Click += new System.EventHandler(this.btnAddSelected_Click);
            // 
            // lblStatus
            // 
            resources.ApplyResources(this.lblStatus, "lblStatus");
            this.lblStatus.BackColor = System.Drawing.Color.Transparent;
            this.lblStatus.Name = "lblStatus";
            // 
            // lblSetupDCOLabel
            // 
            resources.ApplyResources(this.lblSetupDCOLabel, "lblSetupDCOLabel");
            this.lblSetupDCOLabel.BackColor = System.Drawing.Color.Transparent;
            this.lblSetupDCOLabel.ForeColor = System.Drawing.Color.Blue;
            this.lblSetupDCOLabel.Name = "lblSetupDCOLabel";
            // 
            // lblFingerprintDatabase
            // 
            resources.ApplyResources(this.lblFingerprintDatabase, "lblFingerprintDatabase");
            this.lblFingerprintDatabase.BackColor = System.Drawing.Color.Transparent;
            this.lblFingerprintDatabase.ForeColor = System.Drawing.Color.Blue;
            this.lblFingerprintDatabase.Name = "lblFingerprintDatabase";
            // 
            // lblFingerprintDirectory
            // 
            resources.ApplyResources(this.lblFingerprintDirectory, "lblFingerprintDirectory");
            this.lblFingerprintDirectory.BackColor = System.Drawing.Color.Transparent;
            this.lblFingerprintDirectory.ForeColor = System.Drawing.Color.Blue;
            this.lblFingerprintDirectory.Name = "lblFingerprintDirectory";
            // 
            // lblBackupDirectory
            // 
            resources.ApplyResources(this.lblBackupDirectory, "lblBackupDirectory");
            this.lblBackupDirectory.BackColor = System.Drawing.Color.Transparent;
            this.lblBackupDirectory.ForeColor = System.Drawing.Color.Blue;
            this.lblBackupDirectory.Name = "lblBackupDirectory";
            // 
            // lblSetupDCO
            // 
            resources.ApplyResources(this.lblSetupDCO, "lblSetupDCO");
            this.lblSetupDCO.BackColor = System.Drawing.Color.Transparent;
            this.lblSetupDCO.ForeColor = System.Drawing.Color.Blue;
            this.lblSetupDCO.Name = "lblSetupDCO";
            // 
            // panelBackdrop
            // 
            this.panelBackdrop.BackColor = System.Drawing.Color.WhiteSmoke;
            this.panelBackdrop.Controls.Add(this.lblStatusLabel);
            this.panelBackdrop.Controls.Add(this.lblStatus);
            this.panelBackdrop.Controls.Add(this.lblSetupDCO);
            this.panelBackdrop.Controls.Add(this.lblSetupDCOLabel);
            this.panelBackdrop.Controls.Add(this.lvDisplay);
            this.panelBackdrop.Controls.Add(this.lblFingerprintDatabase);
            this.panelBackdrop.Controls.Add(this.lblFingerprintDirectory);
            this.panelBackdrop.Controls.Add(this.lblBackupDirectory);
            this.panelBackdrop.Controls.Add(this.lblFingerprintDirectoryLabel);
            this.panelBackdrop.Controls.Add(this.lblUDLLabel);
            this.panelBackdrop.Controls.Add(this.lblBackupDirectoryLabel);
            this.panelBackdrop.Controls.Add(this.btnConnect);
            this.panelBackdrop.ForeColor = System.Drawing.Color.Blue;
            resources.ApplyResources(this.panelBackdrop, "panelBackdrop");
            this.panelBackdrop.Name = "panelBackdrop";
            // 
            // lblStatusLabel
            // 
            resources.ApplyResources(this.lblStatusLabel, "lblStatusLabel");
            this.lblStatusLabel.BackColor = System.Drawing.Color.Transparent;
            this.lblStatusLabel.Name = "lblStatusLabel";
            // 
            // lblCurrentDirectory
            // 
            resources.ApplyResources(this.lblCurrentDirectory, "lblCurrentDirectory");
            this.lblCurrentDirectory.Name = "lblCurrentDirectory";
            // 
            // lblFMTBackupDirectory
            // 
            resources.ApplyResources(this.lblFMTBackupDirectory, "lblFMTBackupDirectory");
            this.lblFMTBackupDirectory.Name = "lblFMTBackupDirectory";
            // 
            // btnFindOrphans
            // 
            resources.ApplyResources(this.btnFindOrphans, "btnFindOrphans");
            this.btnFindOrphans.Name = "btnFindOrphans";
            this.btnFindOrphans.UseVisualStyleBackColor = true;
            this.btnFindOrphans.Click += new System.EventHandler(this.btnFindOrphans_Click);
            // 
            // lblMode
            // 
            resources.ApplyResources(this.lblMode, "lblMode");
            this.lblMode.Name = "lblMode";
            // 
            // btnAnalyze
            // 
            resources.ApplyResources(this.btnAnalyze, "btnAnalyze");
            this.btnAnalyze.Name = "btnAnalyze";
            this.btnAnalyze.UseVisualStyleBackColor = true;
            this.btnAnalyze.Click += new System.EventHandler(this.btnAnalyze_Click);
            // 
            // comboboxSortBy
            // 
            this.comboboxSortBy.FormattingEnabled = true;
            resources.ApplyResources(this.comboboxSortBy, "comboboxSortBy");
            this.comboboxSortBy.Name = "comboboxSortBy";
            this.comboboxSortBy.TabStop = false;
            // 
            // btnExport
            // 
            resources.ApplyResources(this.btnExport, "btnExport");
            this.btnExport.Name = "btnExport";
            this.btnExport.UseVisualStyleBackColor = true;
            this.btnExport.Click += new System.EventHandler(this.btnExport_Click);
            // 
            // lblSortBy
            // 
            resources.ApplyResources(this.lblSortBy, "lblSortBy");
            this.lblSortBy.Name = "lblSortBy";
            // 
            // btnDCOToFPXML
            // 
            resources.ApplyResources(this.btnDCOToFPXML, "btnDCOToFPXML");
            this.btnDCOToFPXML.Name = "btnDCOToFPXML";
            this.btnDCOToFPXML.UseVisualStyleBackColor = true;
            this.btnDCOToFPXML.Click += new System.EventHandler(this.btnDCOToFPXML_Click);
            // 
            // Form1
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Silver;
            this.Controls.Add(this.btnDCOToFPXML);
            this.Controls.Add(this.lblSortBy);
            this.Controls.Add(this.btnExport);
            this.Controls.Add(this.comboboxSortBy);
            this.Controls.Add(this.btnAnalyze);
            this.Controls.Add(this.lblMode);
            this.Controls.Add(this.btnFindOrphans);
            this.Controls.Add(this.lblFMTBackupDirectory);
            this.Controls.Add(this.lblCurrentDirectory);
            this.Controls.Add(this.btnAddSelected);
            this.Controls.Add(this.btnDeleteSelected);
            this.Controls.Add(btnSelectAll);
            this.Controls.Add(this.btnFindFPXMLFiles);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.panelBackdrop);
            this.Name = "Form1";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.Shown += new System.EventHandler(this.Form1_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panelBackdrop.ResumeLayout(false);
            this.panelBackdrop.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button btnConnect;
        private System.Windows.Forms.Label lblUDLLabel;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Button btnFindFPXMLFiles;
        private System.Windows.Forms.Label lblFingerprintDirectoryLabel;
        private System.Windows.Forms.Label lblBackupDirectoryLabel;
        private System.Windows.Forms.ListView lvDisplay;
        private System.Windows.Forms.Button btnDeleteSelected;
        private System.Windows.Forms.Button btnAddSelected;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.Label lblSetupDCOLabel;
        private System.Windows.Forms.Label lblFingerprintDatabase;
        private System.Windows.Forms.Label lblFingerprintDirectory;
        private System.Windows.Forms.Label lblBackupDirectory;
        private System.Windows.Forms.Label lblSetupDCO;
        private System.Windows.Forms.Panel panelBackdrop;
        private System.Windows.Forms.Label lblStatusLabel;
        private System.Windows.Forms.Label lblCurrentDirectory;
        private System.Windows.Forms.Label lblFMTBackupDirectory;
        private System.Windows.Forms.Button btnFindOrphans;
        private System.Windows.Forms.Label lblMode;
        private System.Windows.Forms.Button btnAnalyze;
        private System.Windows.Forms.ComboBox comboboxSortBy;
        private System.Windows.Forms.Button btnExport;
        private System.Windows.Forms.Label lblSortBy;
        private System.Windows.Forms.Button btnDCOToFPXML;
    }
}

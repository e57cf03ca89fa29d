using System.Windows.Forms;

namespace AllPrograms
{
    partial class Form1
    {
        private System.ComponentModel.IContainer components = null;

        private TreeView appTreeView;
        private Label loadingLabel;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        // these are inserted by the IDE, would advise not to touch
        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.appTreeView = new System.Windows.Forms.TreeView();
            this.loadingLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // appTreeView
            // 
            this.appTreeView.Location = new System.Drawing.Point(0, 0);
            this.appTreeView.Name = "appTreeView";
            this.appTreeView.Size = new System.Drawing.Size(284, 420);
            this.appTreeView.TabIndex = 0;
            this.appTreeView.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            //
            // loadingLabel
            //
            this.loadingLabel.AutoSize = true;
            this.loadingLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.loadingLabel.Location = new System.Drawing.Point(90, 190);
            this.loadingLabel.Name = "loadingLabel";
            this.loadingLabel.Size = new System.Drawing.Size(93, 24);
            this.loadingLabel.TabIndex = 1;
            this.loadingLabel.Text = "Loading...";
            //
            // Form1
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 422);
            this.Controls.Add(this.loadingLabel);
            this.Controls.Add(this.appTreeView);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Form1";
            this.Text = "Form1";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}

/*
 * A modal About box showing the product name. OK carries DialogResult.OK and is also the
 * AcceptButton, so both a click and Enter close the box with OK.
 */
using System;
using System.Windows.Forms;

namespace IEInk
{
	/// <summary>
	/// The About box that the bar's About button opens.
	/// </summary>
	public class frmAbout : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label product;
		private System.Windows.Forms.Button ok;
		private System.ComponentModel.Container components = null;

		public frmAbout()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null ) components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.product = new System.Windows.Forms.Label();
			this.ok = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// product
			// 
			this.product.Location = new System.Drawing.Point(16, 16);
			this.product.Name = "product";
			this.product.Size = new System.Drawing.Size(200, 24);
			this.product.Text = "IE Ink 1.0.0.0";
			// 
			// ok
			// 
			this.ok.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.ok.Location = new System.Drawing.Point(144, 48);
			this.ok.Name = "ok";
			this.ok.Size = new System.Drawing.Size(72, 24);
			this.ok.Text = "OK";
			// 
			// frmAbout
			// 
			this.AcceptButton = this.ok;
			this.ClientSize = new System.Drawing.Size(232, 88);
			this.Controls.Add(this.ok);
			this.Controls.Add(this.product);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmAbout";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "About IE Ink";
			this.ResumeLayout(false);

		}
		#endregion
	}
}

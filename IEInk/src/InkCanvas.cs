using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using mshtml;

namespace IEInk
{
	/// <summary>
	/// The ink layer over the browser window. InkBar places and sizes it, and lays Pane, its
	/// toolbar, where the bar is. Leaving ink mode puts the ink into the page.
	/// </summary>
	public class InkCanvas : System.Windows.Forms.Form
	{
		public System.Windows.Forms.Panel Pane;
		private System.Windows.Forms.Button leave;
		private System.ComponentModel.Container components = null;

		public IHTMLDocument2 doc;
		public string dir;
		public SHDocVw.WebBrowserClass Explorer;
		private Bitmap ink;
		private Point last;

		public InkCanvas()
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
				if( ink != null ) ink.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.Pane = new System.Windows.Forms.Panel();
			this.leave = new System.Windows.Forms.Button();
			this.Pane.SuspendLayout();
			this.SuspendLayout();
			// 
			// Pane
			// 
			this.Pane.Controls.Add(this.leave);
			this.Pane.Name = "Pane";
			this.Pane.Size = new System.Drawing.Size(504, 40);
			// 
			// leave
			// 
			this.leave.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.leave.Location = new System.Drawing.Point(8, 4);
			this.leave.Name = "leave";
			this.leave.Size = new System.Drawing.Size(112, 32);
			this.leave.Text = "Leave Ink Mode";
			this.leave.Click += new System.EventHandler(this.leave_Click);
			// 
			// InkCanvas
			// 
			this.Controls.Add(this.Pane);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "InkCanvas";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Ink Mode";
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.InkCanvas_MouseDown);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.InkCanvas_MouseMove);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.InkCanvas_Paint);
			this.Pane.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void InkCanvas_MouseDown(object sender, MouseEventArgs e)
		{
			last = e.Location;
		}

		/// <summary>
		/// Dragging with the left button draws a stroke.
		/// </summary>
		private void InkCanvas_MouseMove(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left)
			{
				return;
			}
			if (ink == null)
			{
				ink = new Bitmap(Width, Height, PixelFormat.Format32bppArgb);
			}
			using (Graphics g = Graphics.FromImage(ink))
			using (Pen pen = new Pen(Color.Red, 3))
			{
				g.DrawLine(pen, last, e.Location);
			}
			last = e.Location;
			Invalidate();
		}

		private void InkCanvas_Paint(object sender, PaintEventArgs e)
		{
			if (ink != null)
			{
				e.Graphics.DrawImage(ink, 0, 0);
			}
		}

		/// <summary>
		/// Saves the ink as a PNG in dir and lays it over the page's body, then closes.
		/// </summary>
		private void leave_Click(object sender, System.EventArgs e)
		{
			if (ink != null && doc != null)
			{
				string file = Path.Combine(dir, "ink" + DateTime.Now.Ticks + ".png");
				ink.Save(file, ImageFormat.Png);
				doc.body.innerHTML += "<img style=\"position:absolute;left:0;top:0\" src=\"" + new Uri(file).AbsoluteUri + "\">";
			}
			Close();
		}
	}
}

using System;
using System.Drawing;
using System.Windows.Forms;

namespace MyNRDesigner.UI
{
	/// <summary>
	/// A panel with a title strip on top; its docked children start below it, at y=20.
	/// </summary>
	public class MyTabbedPanel : Panel
	{
		private const int TITLE_HEIGHT = 20;

		/// <summary>Creates the panel.</summary>
		public MyTabbedPanel()
		{
			this.Padding = new Padding(0, TITLE_HEIGHT, 0, 0);
			this.ResizeRedraw = true;
		}

		/// <summary>Draws the title strip.</summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Rectangle title = new Rectangle(0, 0, this.Width, TITLE_HEIGHT);
			e.Graphics.FillRectangle(SystemBrushes.ActiveCaption, title);
			e.Graphics.DrawString(this.Text, this.Font, SystemBrushes.ActiveCaptionText, 4, 4);
		}
	}
}

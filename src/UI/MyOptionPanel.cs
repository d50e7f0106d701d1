using System;
using System.Drawing;
using System.Windows.Forms;

namespace MyNRDesigner.UI
{
	/// <summary>
	/// A list of option buttons; a click on one raises OptionClick with its MyPanelOption.
	/// </summary>
	public class MyOptionPanel : FlowLayoutPanel
	{
		/// <summary>Handles the click on an option.</summary>
		public delegate void OptionClickEventHandler(object sender, OptionEventArgs e);

		/// <summary>
		/// Data of the click on an option.
		/// </summary>
		public class OptionEventArgs : EventArgs
		{
			private MyPanelOption _option;

			/// <summary>Creates the event data.</summary>
			public OptionEventArgs(MyPanelOption option)
			{
				_option = option;
			}

			/// <summary>The option clicked.</summary>
			public MyPanelOption Option
			{
				get { return _option; }
			}
		}

		/// <summary>Raised when an option is clicked.</summary>
		public event OptionClickEventHandler OptionClick;

		/// <summary>Creates the panel.</summary>
		public MyOptionPanel()
		{
			this.FlowDirection = FlowDirection.TopDown;
			this.WrapContents = false;
			this.AutoScroll = true;
		}

		/// <summary>Removes every option.</summary>
		public void ClearOptions()
		{
			this.Controls.Clear();
		}

		/// <summary>Adds an option button.</summary>
		public void AddOptionButton(string text, Image image, object key)
		{
			MyPanelOption option = new MyPanelOption(key, text, image);
			option.Ordinal = this.Controls.Count;
			Button button = new Button();
			button.Text = text;
			button.Image = image;
			button.ImageAlign = ContentAlignment.MiddleLeft;
			button.TextAlign = ContentAlignment.MiddleLeft;
			button.TextImageRelation = TextImageRelation.ImageBeforeText;
			button.FlatStyle = FlatStyle.Flat;
			button.Width = 160;
			button.Tag = option;
			button.Click += new EventHandler(this.button_Click);
			this.Controls.Add(button);
		}

		/// <summary>Adds a space between options.</summary>
		public void AddOptionSpace()
		{
			Panel space = new Panel();
			space.Height = 6;
			space.Width = 160;
			this.Controls.Add(space);
		}

		private void button_Click(object sender, EventArgs e)
		{
			if (OptionClick != null)
			{
				OptionClick(this, new OptionEventArgs((MyPanelOption)((Button)sender).Tag));
			}
		}
	}
}

/*
 * Defines an empty Windows form whose only setup is a component container and caption; disposing
 * the form also disposes that container.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace LinkerClicker
{
	public class MessageForm : Form
	{
		private IContainer components = null;

		public MessageForm()
		{
			this.InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
				this.components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Text = "MessageForm";
		}
	}
}

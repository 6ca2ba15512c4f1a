// Stand-in for the dashboard host's component library: a level slider with a check beside it.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace QuaviLor.Dashboard.Components
{
	/// <summary>
	/// A stock CheckBox on the left and a stock TrackBar filling the rest; their events are passed
	/// on, so they fire only when the value really changes.
	/// </summary>
	public class CheckedTrackBar : UserControl
	{
		private CheckBox checkBox;
		private TrackBar trackBar;
		private Color primaryColour;
		private Color secondaryColour;

		public event EventHandler CheckedChanged;
		public event EventHandler ValueChanged;

		public CheckedTrackBar()
		{
			checkBox = new CheckBox();
			checkBox.Dock = DockStyle.Left;
			checkBox.Width = 20;
			checkBox.CheckedChanged += (sender, e) => CheckedChanged?.Invoke(this, e);
			trackBar = new TrackBar();
			trackBar.AutoSize = false;
			trackBar.Dock = DockStyle.Fill;
			trackBar.TickStyle = TickStyle.None;
			trackBar.ValueChanged += (sender, e) => ValueChanged?.Invoke(this, e);
			// Docking lays out the last one added first, so the check takes the left edge.
			Controls.Add(trackBar);
			Controls.Add(checkBox);
		}

		public Boolean Checked
		{
			get { return checkBox.Checked; }
			set { checkBox.Checked = value; }
		}

		public Int32 Value
		{
			get { return trackBar.Value; }
			set { trackBar.Value = value; }
		}

		public Int32 Maximum
		{
			get { return trackBar.Maximum; }
			set { trackBar.Maximum = value; }
		}

		public Color PrimaryColour
		{
			get { return primaryColour; }
			set { primaryColour = BackColor = value; }
		}

		public Color SecondaryColour
		{
			get { return secondaryColour; }
			set { secondaryColour = ForeColor = value; }
		}
	}
}

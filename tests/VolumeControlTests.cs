/*
 * Tests drive the volume panel through the example host's CreateHost, whose Load handler runs
 * InitializeControl and CheckThemeElements, and whose FormClosed handler runs ClosingComponent
 * when each test closes the form. Access opens its own mixer handle, reads or writes one control's
 * 32-bit value and closes it again, so a test can preset the device before showing the panel or
 * act as another client while it is shown. PumpUntil runs the message loop so that changes made
 * outside the panel can reach the slider.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using QuaviLor.Dashboard.Components;
using Xunit;
using Panel = VolumeControl.VolumeControl;

namespace Tests
{
	/// <summary>
	/// Each test shows the panel in the example host's window; the mixer stand-in plays the device
	/// and a second handle on it plays another mixer client.
	/// </summary>
	public class VolumeControlTests
	{
		private const Int32 VolumeId = 1;
		private const Int32 MuteId = 2;

		private static Form Show(out Panel panel, out CheckedTrackBar slider)
		{
			// Showing the form raises Load, so the panel is initialized and themed before the
			// slider is inspected; Single fails the test unless exactly one panel and one slider
			// exist.
			Form form = ExampleHost.Program.CreateHost(typeof(Panel));
			form.Show();
			panel = form.Controls.OfType<Panel>().Single();
			slider = panel.Controls.OfType<CheckedTrackBar>().Single();
			return form;
		}

		private static Int32 Access(Int32 controlId, Int32? newValue)
		{
			IntPtr client;
			// A nonzero result from opening the mixer fails the test at once.
			Assert.Equal(0, Panel.mixerOpen(out client, 0, IntPtr.Zero, 0, 0));
			Panel.MIXERCONTROLDETAILS mcd = new Panel.MIXERCONTROLDETAILS();
			mcd.cbStruct = Marshal.SizeOf(mcd);
			mcd.dwControlID = controlId;
			// One channel of four bytes matches the single 32-bit value held in the buffer.
			mcd.cChannels = 1;
			mcd.cbDetails = 4;
			mcd.paDetails = Marshal.AllocHGlobal(4);
			// A read starts from zero, so the buffer holds only what the call puts there.
			Marshal.WriteInt32(mcd.paDetails, newValue ?? 0);
			// A null newValue reads and any other value writes; either way the value returned is
			// what the buffer holds afterwards.
			Assert.Equal(0, newValue.HasValue ? Panel.mixerSetControlDetails(client, ref mcd, 0) : Panel.mixerGetControlDetails(client, ref mcd, 0));
			Int32 value = Marshal.ReadInt32(mcd.paDetails);
			Marshal.FreeHGlobal(mcd.paDetails);
			Panel.mixerClose(client);
			return value;
		}

		/// <summary>
		/// The condition is checked once more after the loop, so it still counts if it came true in
		/// the last pass.
		/// </summary>
		private static Boolean PumpUntil(Func<Boolean> done, Int32 milliseconds = 3000)
		{
			DateTime deadline = DateTime.Now.AddMilliseconds(milliseconds);
			while (!done() && DateTime.Now < deadline)
			{
				Application.DoEvents();
			}
			return done();
		}

		[Fact]
		public void HostShowsTitleIconAndPanelAtInitialHeight()
		{
			Panel panel;
			CheckedTrackBar slider;
			using (Form form = Show(out panel, out slider))
			{
				Assert.Equal("Volume Control", form.Text);
				// The height comes from the panel's InitialHeight attribute via CreateHost.
				Assert.Equal(43, panel.Height);
				// This is the size of the loaded image file itself, not the 16 by 16 box it is
				// placed in.
				Assert.Equal(new Size(16, 16), form.Controls.OfType<PictureBox>().Single().Image.Size);
				form.Close();
			}
		}

		[Fact]
		public void StartUpShowsTheDevicesVolumeMaximumAndMute()
		{
			// Values are set before the form is shown so they must be read at start-up.
			Access(VolumeId, 1234);
			Access(MuteId, 1);
			Panel panel;
			CheckedTrackBar slider;
			using (Form form = Show(out panel, out slider))
			{
				Assert.Equal(65535, slider.Maximum);
				Assert.Equal(1234, slider.Value);
				Assert.True(slider.Checked);
				form.Close();
			}
		}

		[Fact]
		public void MovingTheSliderWritesTheVolume()
		{
			Panel panel;
			CheckedTrackBar slider;
			using (Form form = Show(out panel, out slider))
			{
				slider.Value = 5000;
				Assert.Equal(5000, Access(VolumeId, null));
				form.Close();
			}
		}

		[Fact]
		public void TickingTheCheckWritesTheMute()
		{
			// Mute is cleared first so that setting Checked is a real change and CheckedChanged
			// fires.
			Access(MuteId, 0);
			Panel panel;
			CheckedTrackBar slider;
			using (Form form = Show(out panel, out slider))
			{
				slider.Checked = true;
				Assert.Equal(1, Access(MuteId, null));
				form.Close();
			}
		}

		[Fact]
		public void ChangeByAnotherClientMovesSliderAndSetsCheck()
		{
			Access(MuteId, 0);
			Panel panel;
			CheckedTrackBar slider;
			using (Form form = Show(out panel, out slider))
			{
				Access(VolumeId, 7000);
				Access(MuteId, 1);
				// The panel learns of another client's change through the message loop, so it must
				// be pumped.
				Assert.True(PumpUntil(() => slider.Value == 7000 && slider.Checked));
				form.Close();
			}
		}

		[Fact]
		public void NoChangeReachesThePanelAfterClosing()
		{
			Access(VolumeId, 3000);
			Panel panel;
			CheckedTrackBar slider;
			using (Form form = Show(out panel, out slider))
			{
				panel.ClosingComponent();
				Access(VolumeId, 9000);
				// The wait is expected to time out, with the slider still at 3000.
				Assert.False(PumpUntil(() => slider.Value != 3000, 500));
				form.Close();
			}
		}

		[Fact]
		public void WithoutAMixerDeviceTheSliderIsEmptyAndClear()
		{
			Environment.SetEnvironmentVariable("WINMM_MIXER_DEVICES", "0");
			try
			{
				Panel panel;
				CheckedTrackBar slider;
				using (Form form = Show(out panel, out slider))
				{
					Assert.Equal(0, slider.Maximum);
					Assert.Equal(0, slider.Value);
					Assert.False(slider.Checked);
					form.Close();
				}
			}
			finally
			{
				// Cleared in finally so later tests see the default device count.
				Environment.SetEnvironmentVariable("WINMM_MIXER_DEVICES", null);
			}
		}

		[Fact]
		public void ThemeColoursTheSliderFromBackgroundPixelAndTextColour()
		{
			Panel panel;
			CheckedTrackBar slider;
			using (Form form = Show(out panel, out slider))
			{
				Bitmap background = new Bitmap(panel.Width, panel.Height);
				background.SetPixel(panel.Width / 2, 1, Color.FromArgb(255, 10, 20, 30));
				panel.ComponentBackgroundImage = background;
				panel.ComponentTextColor = Color.Gold;
				panel.CheckThemeElements();
				// Colours are compared by ARGB value, because Color equality also compares how the
				// colour was made.
				Assert.Equal(Color.FromArgb(255, 10, 20, 30).ToArgb(), slider.PrimaryColour.ToArgb());
				Assert.Equal(Color.Gold, slider.SecondaryColour);
				form.Close();
			}
		}
	}
}

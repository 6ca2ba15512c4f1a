/*
 * Binds a track bar with a check state to the volume and mute controls of the speaker line on
 * mixer device 0, through the winmm mixer API. InitializeControl opens the mixer with this window
 * as the callback target, looks up both controls, and loads their current values into the track
 * bar. After that, any change to the track bar's value or check state is written to the mixer by
 * the Set helpers. Mixer change notifications that reach WndProc are read back into the track bar.
 * The mixer handle and the two control descriptors are shared state that InitializeControl must
 * fill before the handlers run, and ClosingComponent closes the handle.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using QuaviLor.Dashboard.Components.Attributes;
using QuaviLor.Dashboard.Components;

namespace VolumeControl
{
	[InitialHeight(43)]
	[ComponentTitle("Volume Control")]
	[ComponentIcon("Volume Control.png")]
	public class VolumeControl : ComponentControl
	{
		#region Message Constants
		/// <summary>
		/// Sent to the callback window when a control value changes; wParam carries the mixer
		/// handle and lParam the control ID, which is how WndProc matches it.
		/// </summary>
		public const Int32 MM_MIXM_CONTROL_CHANGE = 0x3D1;
		public const Int32 MM_MIXM_LINE_CHANGE = 0x3D0;
		#endregion

		#region Structs
		public struct MIXERCAPS
		{
			public Int32 wMid;
			public Int32 wPid;
			public Int32 vDriverVersion;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
			public String szPname;
			public Int32 fdwSupport;
			public Int32 cDestinations;
		}

		/// <summary>
		/// Filled by GetMixerControl. Later code uses only dwControlID, to address the control, and
		/// lMaximum, as the track bar range. The fixed-length strings keep Marshal.SizeOf equal to
		/// the native size passed in cbStruct and cbmxctrl.
		/// </summary>
		public struct MIXERCONTROL
		{
			public Int32 cbStruct;
			public Int32 dwControlID;
			public Int32 dwControlType;
			public Int32 fdwControl;
			public Int32 cMultipleItems;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
			public String szShortName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public String szName;
			public Int32 lMinimum;
			public Int32 lMaximum;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
			public Int32[] reserved;
		}

		/// <summary>
		/// cbDetails is the size of one item, and paDetails points to an unmanaged buffer of such
		/// items; with cChannels set to 1 the control is read and written as one uniform value for
		/// all channels.
		/// </summary>
		public struct MIXERCONTROLDETAILS
		{
			public Int32 cbStruct;
			public Int32 dwControlID;
			public Int32 cChannels;
			public Int32 cMultipleItems;
			public Int32 cbDetails;
			public IntPtr paDetails;
		}

		/// <summary>
		/// A Boolean struct field marshals as a 4-byte Win32 BOOL by default, which matches the
		/// native item size.
		/// </summary>
		public struct MIXERCONTROLDETAILS_BOOLEAN
		{
			public Boolean fValue;
		}

		public struct MIXERCONTROLDETAILS_LISTTEXT
		{
			public Int32 dwParam1;
			public Int32 dwParam2;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public String szName;
		}

		public struct MIXERCONTROLDETAILS_SIGNED
		{
			public Int32 lValue;
		}

		public struct MIXERCONTROLDETAILS_UNSIGNED
		{
			public Int32 dwValue;
		}

		public struct MIXERLINE
		{
			public Int32 cbStruct;
			public Int32 dwDestination;
			public Int32 dwSource;
			public Int32 dwLineID;
			public Int32 fdwLine;
			public Int32 dwUser;
			public Int32 dwComponentType;
			public Int32 cChannels;
			public Int32 cConnections;
			public Int32 cControls;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
			public String szShortName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public String szName;
			public Int32 dwType;
			public Int32 dwDeviceID;
			public Int16 wMid;
			public Int16 wPid;
			public Int32 vDriverVersion;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
			public String szPname;
		}

		public struct MIXERLINECONTROLS
		{
			public Int32 cbStruct;
			public Int32 dwLineID;
			public Int32 dwControlType;
			public Int32 cControls;
			public Int32 cbmxctrl;
			public IntPtr pamxctrl;
		}
		#endregion

		#region Constants
		/// <summary>
		/// Passed as the device ID to mixerOpen, so the value 0 opens the first mixer device.
		/// </summary>
		public const Int32 MIXER_OBJECTF_MIXER = 0x0;
		public const Int32 MMSYSERR_NOERROR = 0;
		public const Int32 MIXERLINE_COMPONENTTYPE_DST_SPEAKERS = 4;
		public const Int32 MIXER_GETLINEINFOF_COMPONENTTYPE = 3;
		public const Int32 MIXERCONTROL_CONTROLTYPE_VOLUME = 1342373889;
		public const Int32 MIXERCONTROL_CONTROLTYPE_MUTE = 536936450;
		public const Int32 MIXERCONTROL_CONTROLTYPE_EQUALIZER = 1342373892;
		public const Int32 MIXER_SETCONTROLDETAILSF_VALUE = 0x0;
		public const Int32 MIXER_GETLINECONTROLSF_ONEBYTYPE = 0x00000002;
		/// <summary>
		/// Makes mixerOpen treat dwCallback as a window handle, so change notifications arrive in
		/// this control's WndProc.
		/// </summary>
		public const Int32 CALLBACK_WINDOW = 0x00010000;
		#endregion

		#region DLL Imports
		[DllImport("winmm.dll", EntryPoint = "mixerClose")]
		public static extern Int32 mixerClose(IntPtr hmx);

		[DllImport("winmm.dll", EntryPoint = "mixerGetControlDetails")]
		public static extern Int32 mixerGetControlDetails(IntPtr hmxobj, ref MIXERCONTROLDETAILS pmxcd, Int32 fdwDetails);

		[DllImport("winmm.dll", EntryPoint = "mixerGetDevCaps")]
		public static extern Int32 mixerGetDevCaps(IntPtr uMxId, out MIXERCAPS pmxcaps, Int32 cbmxcaps);

		[DllImport("winmm.dll", EntryPoint = "mixerGetID")]
		public static extern Int32 mixerGetID(IntPtr hmxobj, out Int32 pumxID, Int32 fdwId);

		[DllImport("winmm.dll", EntryPoint = "mixerGetLineControls")]
		public static extern Int32 mixerGetLineControls(IntPtr hmxobj, ref MIXERLINECONTROLS pmxlc, Int32 fdwControls);

		[DllImport("winmm.dll", EntryPoint = "mixerGetLineInfo")]
		public static extern Int32 mixerGetLineInfo(IntPtr hmxobj, ref MIXERLINE pmxl, Int32 fdwInfo);

		[DllImport("winmm.dll", EntryPoint = "mixerGetNumDevs")]
		public static extern Int32 mixerGetNumDevs();

		[DllImport("winmm.dll", EntryPoint = "mixerMessage")]
		public static extern Int32 mixerMessage(IntPtr hmx, Int32 uMsg, Int32 dwParam1, Int32 dwParam2);

		[DllImport("winmm.dll", EntryPoint = "mixerOpen")]
		public static extern Int32 mixerOpen(out IntPtr phmx, Int32 uMxId, IntPtr dwCallback, Int32 dwInstance, Int32 fdwOpen);

		[DllImport("winmm.dll", EntryPoint = "mixerSetControlDetails")]
		public static extern Int32 mixerSetControlDetails(IntPtr hmxobj, ref MIXERCONTROLDETAILS pmxcd, Int32 fdwDetails);
		#endregion

		/// <summary>
		/// Its Value mirrors the mixer volume and its Checked state mirrors mute.
		/// </summary>
		private CheckedTrackBar trackBarVolume;
		/// <summary>
		/// Shared by every mixer call and compared with WParam to filter notifications.
		/// </summary>
		private IntPtr hMixer;
		/// <summary>
		/// Stays a zero-filled default if the lookup fails, giving a control ID and lMaximum of 0.
		/// </summary>
		private MIXERCONTROL mcVolume;
		private MIXERCONTROL mcMute;
		/// <summary>
		/// The last volume read in WndProc, so repeated notifications with an unchanged value do
		/// not reassign the track bar.
		/// </summary>
		private Int32 previousVolume;

		/// <summary>
		/// Builds the track bar, wires its two events to the mixer writers and places it below the
		/// title area.
		/// </summary>
		public VolumeControl()
		{
			previousVolume = 0;
			trackBarVolume = new CheckedTrackBar();
			trackBarVolume.CheckedChanged += checkBoxMute_CheckedChanged;
			trackBarVolume.Location = new Point(2, 20);
			trackBarVolume.Size = new Size(152, 20);
			trackBarVolume.ValueChanged += trackBarVolume_ValueChanged;
			Controls.Add(trackBarVolume);


			this.Name = "VolumeControl";
			this.Size = new Size(156, 48);

		}

		public override void InitializeControl()
		{
			base.InitializeControl();

			// Reading this.Handle forces the window handle to exist, so notifications have a
			// target.
			Int32 mmr = mixerOpen(out hMixer, MIXER_OBJECTF_MIXER, this.Handle, 0, CALLBACK_WINDOW);
			if (mmr == MMSYSERR_NOERROR)
			{
				GetMixerControl(hMixer, MIXERLINE_COMPONENTTYPE_DST_SPEAKERS, MIXERCONTROL_CONTROLTYPE_VOLUME, out mcVolume);
				GetMixerControl(hMixer, MIXERLINE_COMPONENTTYPE_DST_SPEAKERS, MIXERCONTROL_CONTROLTYPE_MUTE, out mcMute);
			}


			// The range is set before the value so the read volume is assigned against the mixer's
			// own maximum; if the lookup failed, Maximum becomes 0.
			trackBarVolume.Maximum = mcVolume.lMaximum;
			trackBarVolume.Value = GetMixerInt(mcVolume);
			trackBarVolume.Checked = GetMixerBool(mcMute);
		}

		/// <summary>
		/// Allocates an unmanaged buffer for one unsigned item, asks the mixer to fill it, then
		/// copies the item out. The buffer is freed on both paths. An error returns 0, which looks
		/// the same as a real zero volume.
		/// </summary>
		private Int32 GetMixerInt(MIXERCONTROL mc)
		{
			Int32 mmr;

			MIXERCONTROLDETAILS mcd = new MIXERCONTROLDETAILS();
			MIXERCONTROLDETAILS_UNSIGNED mcdUSigned = new MIXERCONTROLDETAILS_UNSIGNED();
			mcd.cbStruct = Marshal.SizeOf(mcd);
			mcd.dwControlID = mc.dwControlID;
			mcd.cChannels = 1;
			mcd.cbDetails = Marshal.SizeOf(mcdUSigned);
			IntPtr pUnsigned = Marshal.AllocHGlobal(Marshal.SizeOf(mcdUSigned));

			mcd.paDetails = pUnsigned;
			// The flag's value 0 is the same value winmm uses for reading a control's value.
			mmr = mixerGetControlDetails(hMixer, ref mcd, MIXER_SETCONTROLDETAILSF_VALUE);
			if (mmr == MMSYSERR_NOERROR)
			{
				mcdUSigned = (MIXERCONTROLDETAILS_UNSIGNED)Marshal.PtrToStructure(pUnsigned, typeof(MIXERCONTROLDETAILS_UNSIGNED));
				Marshal.FreeHGlobal(pUnsigned);
				return mcdUSigned.dwValue;
			}
			else
			{
				Marshal.FreeHGlobal(pUnsigned);
				return 0;
			}
		}
		/// <summary>
		/// Copies val into an unmanaged item and sends it to the mixer; the result code is not
		/// checked.
		/// </summary>
		private void SetMixerInt(MIXERCONTROL mc, Int32 val)
		{
			Int32 mmr;

			MIXERCONTROLDETAILS mcd = new MIXERCONTROLDETAILS();
			MIXERCONTROLDETAILS_UNSIGNED mcdUSigned = new MIXERCONTROLDETAILS_UNSIGNED();
			mcd.cbStruct = Marshal.SizeOf(mcd);
			mcd.dwControlID = mc.dwControlID;
			mcd.cChannels = 1;
			mcd.cbDetails = Marshal.SizeOf(mcdUSigned);
			IntPtr pUnsigned = Marshal.AllocHGlobal(Marshal.SizeOf(mcdUSigned));
			mcd.paDetails = pUnsigned;
			mcdUSigned.dwValue = val;
			Marshal.StructureToPtr(mcdUSigned, pUnsigned, true);
			mmr = mixerSetControlDetails(hMixer, ref mcd, MIXER_SETCONTROLDETAILSF_VALUE);
			Marshal.FreeHGlobal(pUnsigned);
		}

		/// <summary>
		/// Works like GetMixerInt with a BOOL item, and returns false when the read fails.
		/// </summary>
		private Boolean GetMixerBool(MIXERCONTROL mc)
		{
			Int32 mmr;

			MIXERCONTROLDETAILS mcd = new MIXERCONTROLDETAILS();
			MIXERCONTROLDETAILS_BOOLEAN mcdBool = new MIXERCONTROLDETAILS_BOOLEAN();
			mcd.cbStruct = Marshal.SizeOf(mcd);
			mcd.dwControlID = mc.dwControlID;
			mcd.cChannels = 1;
			mcd.cbDetails = Marshal.SizeOf(mcdBool);
			IntPtr pBool = Marshal.AllocHGlobal(Marshal.SizeOf(mcdBool));

			mcd.paDetails = pBool;
			mmr = mixerGetControlDetails(hMixer, ref mcd, MIXER_SETCONTROLDETAILSF_VALUE);
			if (mmr == MMSYSERR_NOERROR)
			{
				mcdBool = (MIXERCONTROLDETAILS_BOOLEAN)Marshal.PtrToStructure(pBool, typeof(MIXERCONTROLDETAILS_BOOLEAN));
				Marshal.FreeHGlobal(pBool);
				return mcdBool.fValue;
			}
			else
			{
				Marshal.FreeHGlobal(pBool);
				return false;
			}
		}

		/// <summary>
		/// Works like SetMixerInt with a BOOL item; the result code is ignored.
		/// </summary>
		private void SetMixerBool(MIXERCONTROL mc, Boolean val)
		{
			Int32 mmr;

			MIXERCONTROLDETAILS mcd = new MIXERCONTROLDETAILS();
			MIXERCONTROLDETAILS_BOOLEAN mcdBool = new MIXERCONTROLDETAILS_BOOLEAN();
			mcd.cbStruct = Marshal.SizeOf(mcd);
			mcd.dwControlID = mc.dwControlID;
			mcd.cChannels = 1;
			mcd.cbDetails = Marshal.SizeOf(mcdBool);
			IntPtr pBool = Marshal.AllocHGlobal(Marshal.SizeOf(mcdBool));
			mcd.paDetails = pBool;
			mcdBool.fValue = val;
			Marshal.StructureToPtr(mcdBool, pBool, true);
			mmr = mixerSetControlDetails(hMixer, ref mcd, MIXER_SETCONTROLDETAILSF_VALUE);
			Marshal.FreeHGlobal(pBool);
		}

		/// <summary>
		/// Takes two steps: find the line with the given component type to get its line ID, then
		/// ask that line for its single control of the given type. If either call fails, mc keeps
		/// its zero-filled default. The hMixer parameter hides the field of the same name.
		/// </summary>
		private void GetMixerControl(IntPtr hMixer, Int32 ComponentType, Int32 ControlType, out MIXERCONTROL mc)
		{
			mc = new MIXERCONTROL();
			Int32 mmr;

			MIXERLINE mxl = new MIXERLINE();
			MIXERLINECONTROLS mlc = new MIXERLINECONTROLS();
			mxl.cbStruct = Marshal.SizeOf(mxl);
			mxl.dwComponentType = ComponentType;
			mmr = mixerGetLineInfo(hMixer, ref mxl, MIXER_GETLINEINFOF_COMPONENTTYPE);
			if (mmr == MMSYSERR_NOERROR)
			{
				mlc.cbStruct = Marshal.SizeOf(mlc);
				mlc.dwLineID = mxl.dwLineID;
				mlc.dwControlType = ControlType;
				// Fetching one control by type needs room for exactly one MIXERCONTROL, so the
				// count is 1 and the buffer holds one struct.
				mlc.cControls = 1;
				mlc.cbmxctrl = Marshal.SizeOf(mc);
				IntPtr pMix = Marshal.AllocHGlobal(Marshal.SizeOf(mc));
				mlc.pamxctrl = pMix;
				mmr = mixerGetLineControls(hMixer, ref mlc, MIXER_GETLINECONTROLSF_ONEBYTYPE);
				if (mmr == MMSYSERR_NOERROR)
				{
					mc = (MIXERCONTROL)Marshal.PtrToStructure(pMix, typeof(MIXERCONTROL));
				}
				Marshal.FreeHGlobal(pMix);
			}
		}

		/// <summary>
		/// Releases the mixer handle before the base class shuts the component down.
		/// </summary>
		public override void ClosingComponent()
		{
			mixerClose(hMixer);
			base.ClosingComponent();
		}

		/// <summary>
		/// Base processing runs first. The message is acted on only when it is a control change for
		/// this mixer handle, and LParam then picks which control to refresh.
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			base.WndProc(ref m);
			if ((m.Msg == MM_MIXM_CONTROL_CHANGE) && (m.WParam == hMixer))
			{


				if (m.LParam.ToInt32() == mcVolume.dwControlID)
				{
					Int32 val = GetMixerInt(mcVolume);
					// Example: if the mixer reports 30000 twice, only the first notification
					// updates previousVolume and the track bar.
					if (val != previousVolume)
					{
						previousVolume = val;
						trackBarVolume.Value = val;
					}
				}
				else if (m.LParam.ToInt32() == mcMute.dwControlID)
				{
					// Mute has no cached value, so every mute notification reassigns Checked.
					trackBarVolume.Checked = GetMixerBool(mcMute);
				}
			}
		}

		/// <summary>
		/// Fires on every Value change, including ones set from WndProc, which writes the same
		/// value back to the mixer.
		/// </summary>
		private void trackBarVolume_ValueChanged(object sender, EventArgs e)
		{
			SetMixerInt(mcVolume, trackBarVolume.Value);
		}

		/// <summary>
		/// Writes the current check state as the mute value.
		/// </summary>
		private void checkBoxMute_CheckedChanged(object sender, EventArgs e)
		{
			SetMixerBool(mcMute, trackBarVolume.Checked);
		}

		public override void CheckThemeElements()
		{
			base.CheckThemeElements();

			// Samples the background image at its horizontal middle on the second pixel row; for a
			// width of 156 that is pixel (78, 1).
			trackBarVolume.PrimaryColour = ComponentBackgroundImage.GetPixel(ComponentBackgroundImage.Width / 2, 1);
			trackBarVolume.SecondaryColour = this.ComponentTextColor;
		}
	}
}

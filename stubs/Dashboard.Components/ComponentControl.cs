// Stand-in for the dashboard host's component library: the base class of every dashboard panel.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace QuaviLor.Dashboard.Components
{
	public class ComponentControl : UserControl
	{
		/// <summary>
		/// The host sets these from its theme before it calls CheckThemeElements.
		/// </summary>
		public Bitmap ComponentBackgroundImage { get; set; }
		public Color ComponentTextColor { get; set; }

		/// <summary>
		/// Called by the host once the panel is on screen.
		/// </summary>
		public virtual void InitializeControl()
		{
		}

		/// <summary>
		/// Called by the host when the panel is closed.
		/// </summary>
		public virtual void ClosingComponent()
		{
		}

		public virtual void CheckThemeElements()
		{
			BackgroundImage = ComponentBackgroundImage;
			ForeColor = ComponentTextColor;
		}
	}
}

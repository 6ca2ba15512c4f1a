// Example host: does the dashboard's part for one component and no more.
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using QuaviLor.Dashboard.Components;
using QuaviLor.Dashboard.Components.Attributes;

namespace ExampleHost
{
	public static class Program
	{
		[STAThread]
		public static void Main()
		{
			Application.Run(CreateHost(typeof(VolumeControl.VolumeControl)));
		}

		/// <summary>
		/// Reads the component's attributes, shows its title and icon above it, creates it at its
		/// initial height with a plain theme and runs its life-cycle calls with the window's.
		/// </summary>
		public static Form CreateHost(Type componentType)
		{
			Int32 height = componentType.GetCustomAttribute<InitialHeightAttribute>().Height;
			String title = componentType.GetCustomAttribute<ComponentTitleAttribute>().Title;
			String icon = componentType.GetCustomAttribute<ComponentIconAttribute>().FileName;

			Form form = new Form();
			form.Text = title;
			PictureBox iconBox = new PictureBox();
			iconBox.Image = Image.FromFile(Path.Combine(Path.GetDirectoryName(componentType.Assembly.Location), icon));
			iconBox.SetBounds(2, 2, 16, 16);
			Label titleLabel = new Label();
			titleLabel.Text = title;
			titleLabel.SetBounds(20, 2, 140, 16);

			ComponentControl component = (ComponentControl)Activator.CreateInstance(componentType);
			component.SetBounds(0, 20, component.Width, height);
			component.ComponentBackgroundImage = new Bitmap(component.Width, height);
			using (Graphics graphics = Graphics.FromImage(component.ComponentBackgroundImage))
			{
				graphics.Clear(Color.SteelBlue);
			}
			component.ComponentTextColor = Color.White;
			form.Controls.AddRange(new Control[] { iconBox, titleLabel, component });
			form.ClientSize = new Size(component.Width, component.Bottom);
			form.Load += (sender, e) =>
			{
				component.InitializeControl();
				component.CheckThemeElements();
			};
			form.FormClosed += (sender, e) => component.ClosingComponent();
			return form;
		}
	}
}

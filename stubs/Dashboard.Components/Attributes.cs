// Stand-in for the dashboard host's component library: the attributes the host reads from a
// component's class before it creates it.
using System;

namespace QuaviLor.Dashboard.Components.Attributes
{
	[AttributeUsage(AttributeTargets.Class)]
	public class InitialHeightAttribute : Attribute
	{
		public InitialHeightAttribute(Int32 height)
		{
			Height = height;
		}

		public Int32 Height { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class ComponentTitleAttribute : Attribute
	{
		public ComponentTitleAttribute(String title)
		{
			Title = title;
		}

		public String Title { get; private set; }
	}

	/// <summary>
	/// Names the icon file that lies beside the component's DLL.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class ComponentIconAttribute : Attribute
	{
		public ComponentIconAttribute(String fileName)
		{
			FileName = fileName;
		}

		public String FileName { get; private set; }
	}
}

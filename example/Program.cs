// Stands in for the host CAD program: loads the plug-in class by name and calls it as the host does.
using System;
using System.Reflection;

namespace Host
{
	internal static class Program
	{
		private static void Main()
		{
			Type type = Assembly.Load("Subassembly").GetType("Subassembly.IND_Overlay_With_Widening_Lane", true);
			object subassembly = Activator.CreateInstance(type);
			foreach (string method in new[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" })
			{
				type.GetMethod(method).Invoke(subassembly, null);
			}
		}
	}
}

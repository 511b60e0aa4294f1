// Stands in for the template that the host CAD program ships beside its executable.
using System;

namespace Autodesk.SubassemblyComposer.CivilRuntime
{
	public class %SubassemblyClassName_Proxy%
	{
		private static void Write(string method)
		{
			Console.WriteLine(method + " %SubassemblyClassName_Proxy% %XamlFileName_Proxy% %Version_Proxy%");
		}

		public void GetLogicalNames()
		{
			Write("GetLogicalNames");
		}

		public void GetInputParameters()
		{
			Write("GetInputParameters");
		}

		public void GetOutputParameters()
		{
			Write("GetOutputParameters");
		}

		public void Draw()
		{
			Write("Draw");
		}
	}
}

/*
 * Compiles a proxy assembly from a template when needed, loads it and forwards four parameterless
 * calls to it through reflection. The static constructor picks the DLL path next to the executing
 * assembly, rebuilds it if it is missing or older than the template, then loads it. Loading caches
 * one shared proxy instance and its method handles in static fields. Every instance method invokes
 * one cached handle with no arguments and discards any result.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace Subassembly
{
	internal class IND_Overlay_With_Widening_Lane
	{
		/// <summary>
		/// Created once in InitializeMethods and shared by all instances of this class.
		/// </summary>
		private static object _subassemblyProxy = null;
		private static MethodInfo _DrawMethod = null;
		private static MethodInfo _GetLogicalNamesMethod = null;
		private static MethodInfo _GetInputParametersMethod = null;
		private static MethodInfo _GetOutputParametersMethod = null;

		/// <summary>
		/// Runs once per process. A compile or load failure escapes it, so every later use of this type
		/// throws TypeInitializationException.
		/// </summary>
		static IND_Overlay_With_Widening_Lane()
		{
			string proxyAssemblyDll = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			proxyAssemblyDll = Path.Combine(proxyAssemblyDll, "cdadc0f11a9d4d0492340e1ce78f51e9_Proxy.dll");
			string executableDirectory = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
			string proxyAssemblyDllTemplateFile = Path.Combine(executableDirectory, "ProxyDllTemplate.tpl");
			bool requiredRecompile = false;
			// A missing DLL forces a compile, which then needs the template, so ReadAllText throws
			// if it is also absent. An existing DLL with no template is loaded as is.
			if (!File.Exists(proxyAssemblyDll)) requiredRecompile = true;
			else if (File.Exists(proxyAssemblyDllTemplateFile))
			{
				DateTime proxyDllTime = File.GetLastWriteTime(proxyAssemblyDll);
				DateTime templateTime = File.GetLastWriteTime(proxyAssemblyDllTemplateFile);
				if (proxyDllTime < templateTime) requiredRecompile = true;
			}

			if (requiredRecompile)
			{
				string sourceCodeTemplate = File.ReadAllText(proxyAssemblyDllTemplateFile);
				string sourceCodes = sourceCodeTemplate.Replace("%SubassemblyClassName_Proxy%", "IND_Overlay_With_Widening_Lane");
				sourceCodes = sourceCodes.Replace("%XamlFileName_Proxy%", "cdadc0f11a9d4d0492340e1ce78f51e9");
				sourceCodes = sourceCodes.Replace("%Version_Proxy%", "13.5.131.0");
				string[] assembliesReferenced = { @"System.Windows.Forms.dll", @"Microsoft.CSharp.dll", @"System.dll" };
				// Removing the old file first means that if compilation fails, no DLL is left and
				// the next process retries.
				if (File.Exists(proxyAssemblyDll)) File.Delete(proxyAssemblyDll);
				CompileCodes(sourceCodes, assembliesReferenced, proxyAssemblyDll);
			}

			InitializeMethods(proxyAssemblyDll);
		}

		private static void InitializeMethods(string dllFile)
		{
			try
			{
				Assembly assembly = Assembly.LoadFrom(dllFile);
				// Passing true makes a missing type throw instead of returning null.
				Type type = assembly.GetType("Autodesk.SubassemblyComposer.CivilRuntime.IND_Overlay_With_Widening_Lane", true);

				// GetMethod returns null for an absent name, and the matching wrapper then throws
				// NullReferenceException when called.
				_DrawMethod = type.GetMethod("Draw");
				_GetLogicalNamesMethod = type.GetMethod("GetLogicalNames");
				_GetInputParametersMethod = type.GetMethod("GetInputParameters");
				_GetOutputParametersMethod = type.GetMethod("GetOutputParameters");

				_subassemblyProxy = Activator.CreateInstance(type);
			}
			catch (Exception)
			{
				throw;
			}
		}

		private static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
		{
			// The third argument asks the compiler to emit debug information.
			var compilerParameters = new System.CodeDom.Compiler.CompilerParameters(assembliesReferenced, outputDLLPath, true);
			compilerParameters.GenerateExecutable = false;

			using (Microsoft.CSharp.CSharpCodeProvider csharpCompiler = new Microsoft.CSharp.CSharpCodeProvider())
			{
				var results = csharpCompiler.CompileAssemblyFromSource(compilerParameters, new string[] { sourceCodes });

				if (results.Errors.HasErrors)
				{
					throw new ApplicationException("Failed to compile assembly from source!" + results.Errors.ToString());
				}
			}
		}

		public void Draw()
		{
			// Any exception thrown by the proxy arrives wrapped in TargetInvocationException.
			_DrawMethod.Invoke(_subassemblyProxy, null);
		}

		public void GetLogicalNames()
		{
			_GetLogicalNamesMethod.Invoke(_subassemblyProxy, null);
		}

		public void GetOutputParameters()
		{
			_GetOutputParametersMethod.Invoke(_subassemblyProxy, null);
		}

		public void GetInputParameters()
		{
			_GetInputParametersMethod.Invoke(_subassemblyProxy, null);
		}
	}
}

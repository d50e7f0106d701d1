/*
 * Tests FwDetector's answers as registry keys under HKEY_LOCAL_MACHINE are created and changed,
 * and BuildInfo's version text for a freshly compiled assembly whose file time the test sets.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Reflection;
using Microsoft.CSharp;
using Microsoft.Win32;
using Xunit;

namespace MyNRDesigner.Tests
{
	public class BuildAndFrameworkTests
	{
		private const string NET_FX_10 = @"Software\Microsoft\.NETFramework\Policy\v1.0";
		private const string NET_FX_11 = @"Software\Microsoft\NET Framework Setup\NDP\v1.1.4322";

		[Fact]
		public void FwDetectorReadsTheFrameworkKeysOfTheRegistry()
		{
			try
			{
				// An empty value under the 1.0 key must read as not installed, and a non-empty one
				// as installed.
				RegistryKey v10 = Registry.LocalMachine.CreateSubKey(NET_FX_10);
				v10.SetValue("3705", "");
				v10.Close();
				Assert.False(FwDetector.IsNetfx10Installed());
				v10 = Registry.LocalMachine.CreateSubKey(NET_FX_10);
				v10.SetValue("3705", "3321-3705");
				v10.Close();
				Assert.True(FwDetector.IsNetfx10Installed());

				// no 1.1 key at all
				Assert.Equal(-1, FwDetector.GetNetfx11SPLevel());
				RegistryKey v11 = Registry.LocalMachine.CreateSubKey(NET_FX_11);
				// Install set to 0 still counts as not installed and gives no service pack level.
				v11.SetValue("Install", 0);
				v11.Close();
				Assert.False(FwDetector.IsNetfx11Installed());
				Assert.Equal(-1, FwDetector.GetNetfx11SPLevel());
				v11 = Registry.LocalMachine.CreateSubKey(NET_FX_11);
				v11.SetValue("Install", 1);
				v11.SetValue("SP", 1);
				v11.Close();
				Assert.True(FwDetector.IsNetfx11Installed());
				Assert.Equal(1, FwDetector.GetNetfx11SPLevel());

				// no user32 here: the system metrics call fails, which gives -1
				Assert.Equal(-1, FwDetector.GetNetfx10SPLevel());
			}
			finally
			{
				// Cleanup runs even when an assertion failed; false lets it pass when a key was
				// never made, and the check after it expects the detector to read the registry
				// afresh.
				Registry.LocalMachine.DeleteSubKeyTree(NET_FX_10, false);
				Registry.LocalMachine.DeleteSubKeyTree(NET_FX_11, false);
			}
			Assert.False(FwDetector.IsNetfx10Installed());
		}

		[Fact]
		public void BuildCodeComesFromTheFileDate()
		{
			string file = ReportModelTests.TempFile(".dll");
			CompilerParameters parameters = new CompilerParameters(new string[0], file);
			Assert.False(new CSharpCodeProvider().CompileAssemblyFromSource(parameters,
				"[assembly: System.Reflection.AssemblyVersion(\"1.2.3.4\")] public class Dated { }").Errors.HasErrors);
			// BuildCode and the release date line are expected to come from this write time, set
			// after compiling.
			File.SetLastWriteTime(file, new DateTime(2013, 3, 5, 10, 0, 0));
			BuildInfo info = new BuildInfo(Assembly.LoadFile(file));
			Assert.Equal("7DDN3N5", info.BuildCode);
			Assert.Equal("1.2.3.4, build 7DDN3N5", info.FullVersion);
			Assert.EndsWith("Release date:       2013/03/05", info.ToString());
		}
	}
}

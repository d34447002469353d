/*
 * Checks VeeLibrary through a derived class that exposes its protected conversion, error and cache
 * helpers. The checks cover loading by absolute and relative path, host settings, round trips of
 * each value kind, refused values, error mapping, disposal, and use through a proxy from another
 * application domain. Each test gets its own temporary folder holding an empty Sample.vxe.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using Agilent.TMFramework.VeeInterop;
using AgilentCallableVEELib;
using Xunit;

// A test changes the working directory, which the whole process shares.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Agilent.TMFramework.VeeInterop.Tests
{
	/// <summary>
	/// The caller's part: a derived library that opens the protected helpers to the tests.
	/// </summary>
	public class TestLibrary : VeeLibrary
	{
		public TestLibrary(string veeProgramPath) : base(veeProgramPath)
		{
		}

		/// <summary>
		/// Converts one way only, so a test can catch a refusal raised on the way out and compare
		/// the host objects it yields.
		/// </summary>
		public object ToVee(object value)
		{
			return ConvertToVeeType(value);
		}

		public object RoundTrip(object value)
		{
			return ConvertToClrType(ConvertToVeeType(value));
		}

		public Exception ConvertError(COMException ex)
		{
			return ConvertCOMExceptionToVeeException(ex);
		}

		/// <summary>
		/// Exposes UserFunctionsHashtable so the disposal test can seed it and see it emptied.
		/// </summary>
		public Hashtable Cache
		{
			get
			{
				return UserFunctionsHashtable;
			}
		}
	}

	public class VeeLibraryTests : IDisposable
	{
		private string m_dir;
		private string m_file;

		/// <summary>
		/// xUnit builds a new instance for every test, so each test gets a fresh folder under a new
		/// GUID; Dispose removes the folder and everything in it.
		/// </summary>
		public VeeLibraryTests()
		{
			m_dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Directory.CreateDirectory(m_dir);
			m_file = Path.Combine(m_dir, "Sample.vxe");
			File.WriteAllText(m_file, "");
		}

		public void Dispose()
		{
			Directory.Delete(m_dir, true);
		}

		[Fact]
		public void LoadsByAbsolutePath()
		{
			using (TestLibrary library = new TestLibrary(m_file))
			{
				Assert.Equal("Sample", library.Name);
				Assert.Equal(m_file, library.Path);
			}
		}

		/// <summary>
		/// A relative name is looked up first in the working directory and then beside the test
		/// assembly: Sample.vxe exists only in the temp folder and Beside.vxe only beside the
		/// assembly.
		/// </summary>
		[Fact]
		public void LoadsRelativeToWorkingDirectoryThenToAssemblyFolder()
		{
			string saved = Environment.CurrentDirectory;
			string besideAssembly = Path.Combine(Path.GetDirectoryName(typeof(TestLibrary).Assembly.Location), "Beside.vxe");
			File.WriteAllText(besideAssembly, "");
			try
			{
				Environment.CurrentDirectory = m_dir;
				using (TestLibrary library = new TestLibrary("Sample.vxe"))
					Assert.Equal(m_file, library.Path);
				using (TestLibrary library = new TestLibrary("Beside.vxe"))
					Assert.Equal(besideAssembly, library.Path);
			}
			finally
			{
				// Restoring the directory and deleting the extra file keeps later tests
				// independent of this one.
				Environment.CurrentDirectory = saved;
				File.Delete(besideAssembly);
			}
		}

		[Fact]
		public void MissingFileIsError700()
		{
			// A missing file gives error 700 whether the path is absolute or relative, and the
			// relative case keeps the COMException as its inner exception.
			VeeException absolute = Assert.Throws<VeeException>(() => new TestLibrary(Path.Combine(m_dir, "Missing.vxe")));
			Assert.Equal(700, absolute.ErrorNumber);
			VeeException relative = Assert.Throws<VeeException>(() => new TestLibrary("Missing.vxe"));
			Assert.Equal(700, relative.ErrorNumber);
			Assert.IsType<COMException>(relative.InnerException);
		}

		[Fact]
		public void HostSettingsAreKeptAndRead()
		{
			using (TestLibrary library = new TestLibrary(m_file))
			{
				VeeCallServer server = library.VeeCallServer;
				server.DebugEnabled = true;
				server.Left = 10;
				server.Top = 20;
				server.Width = 300;
				server.Height = 200;

				// A second read of VeeCallServer must see the settings made through the first one.
				VeeCallServer again = library.VeeCallServer;
				Assert.True(again.DebugEnabled);
				Assert.Equal(new int[] { 10, 20, 300, 200 }, new int[] { again.Left, again.Top, again.Width, again.Height });
				Assert.True(File.Exists(again.Path));
				Assert.Equal(Path.GetDirectoryName(again.Path), again.InstallDir);
				Assert.NotEmpty(again.Version);
				Assert.NotEmpty(again.IOConfigPath);
			}
		}

		[Fact]
		public void ComplexValuesComeBack()
		{
			Complex[] array = new Complex[] { new Complex(1, 2), new Complex(-3, 0.5) };
			using (TestLibrary library = new TestLibrary(m_file))
			{
				Assert.Equal(new Complex(1.5, -2), library.RoundTrip(new Complex(1.5, -2)));
				Assert.Equal(array, library.RoundTrip(array));
			}
		}

		[Fact]
		public void WaveformComesBack()
		{
			// Eleven points from 0 spaced 0.1 apart end at 0 + 0.1 × 10 = 1, compared to 12 places
			// because the stop time is computed in floating point.
			double[] points = new double[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };
			using (TestLibrary library = new TestLibrary(m_file))
			{
				Waveform back = (Waveform)library.RoundTrip(new Waveform(points, 0, 0.1));
				Assert.Equal(0, back.StartTime);
				Assert.Equal(1, back.StopTime, 12);
				Assert.Equal(points, back.GetYData());
			}
		}

		[Theory]
		[InlineData(MapType.Linear)]
		[InlineData(MapType.Log)]
		public void SpectrumComesBackThroughPolarForm(MapType mapType)
		{
			// Three points from 100 Hz spaced 50 Hz end at 200 Hz. The values travel in polar
			// form, so (3, 4) goes out as magnitude 5, and the parts are compared to 12 places.
			Complex[] points = new Complex[] { new Complex(3, 4), new Complex(-1, 0), new Complex(0, -2) };
			using (TestLibrary library = new TestLibrary(m_file))
			{
				Spectrum back = (Spectrum)library.RoundTrip(new Spectrum(points, 100, 50, mapType));
				Assert.Equal(mapType, back.GetMapType);
				Assert.Equal(100, back.StartFrequency, 12);
				Assert.Equal(200, back.StopFrequency, 12);
				for (int i = 0; i < points.Length; i++)
				{
					Assert.Equal(points[i].Real, back.GetYData()[i].Real, 12);
					Assert.Equal(points[i].Imaginary, back.GetYData()[i].Imaginary, 12);
				}
			}
		}

		[Fact]
		public void ContainersAndOtherValuesPassThrough()
		{
			Complex[,] matrix = new Complex[2, 2];
			using (TestLibrary library = new TestLibrary(m_file))
			{
				// A container passes through unchanged and converts to the same object again,
				// while a plain double and a two-dimensional Complex array come back as they went
				// in.
				VeeDataContainer container = library.VeeCallServer.CreateVeeDataContainer();
				object back = library.RoundTrip(container);
				Assert.IsType<VeeDataContainer>(back);
				Assert.Same(library.ToVee(container), library.ToVee(back));
				Assert.Equal(2.5, library.RoundTrip(2.5));
				Assert.Same(matrix, library.RoundTrip(matrix));
			}
		}

		[Fact]
		public void UnsupportedWaveformsAndSpectraAreRefused()
		{
			Complex[] onePoint = new Complex[] { new Complex(1, 1) };
			using (TestLibrary library = new TestLibrary(m_file))
			{
				// A waveform starting at time 1 is refused, and so is one with a single point in
				// either a waveform or a spectrum.
				Exception late = Assert.Throws<UnsupportedValueConversionException>(() => library.ToVee(new Waveform(new double[3], 1, 0.5)));
				Assert.Equal("Only a waveform that starts at time zero can be converted.", late.Message);
				Exception shortWaveform = Assert.Throws<UnsupportedValueConversionException>(() => library.RoundTrip(new Waveform(new double[1], 0, 0.1)));
				Assert.Equal("A waveform with fewer than two points cannot be converted.", shortWaveform.Message);
				Exception shortSpectrum = Assert.Throws<UnsupportedValueConversionException>(() => library.RoundTrip(new Spectrum(onePoint, 0, 1, MapType.Linear)));
				Assert.Equal("A spectrum with fewer than two points cannot be converted.", shortSpectrum.Message);
			}
		}

		[Fact]
		public void DispatchErrorsBecomeVeeExceptions()
		{
			// Uses the same code that Libraries.Load throws for a missing file, so the mapping to
			// error 700 can be checked without a load.
			COMException notFound = new COMException("File not found", unchecked((int)0x800402BC));
			COMException accessDenied = new COMException("Access denied", unchecked((int)0x80070005));
			using (TestLibrary library = new TestLibrary(m_file))
			{
				VeeException converted = Assert.IsType<VeeException>(library.ConvertError(notFound));
				Assert.Equal(700, converted.ErrorNumber);
				Assert.Same(notFound, converted.InnerException);
				// A code other than file-not-found comes back as the very same exception object.
				Assert.Same(accessDenied, library.ConvertError(accessDenied));
			}
		}

		[Fact]
		public void DisposeReleasesTheCacheAndClosesTheLibrary()
		{
			// Created outside a using block because the test disposes it itself and then checks
			// what is left.
			TestLibrary library = new TestLibrary(m_file);
			VeeCallServer server = library.VeeCallServer;
			Hashtable cache = library.Cache;
			cache["function"] = new UserFunction();

			library.Dispose();
			Assert.Empty(cache);
			// A second Dispose must not throw.
			library.Dispose();

			Assert.Throws<ObjectDisposedException>(() => library.Name);
			Assert.Throws<ObjectDisposedException>(() => library.Path);
			Assert.Throws<ObjectDisposedException>(() => library.VeeCallServer);
			// The server obtained before disposal refuses its members afterwards too.
			Assert.Throws<ObjectDisposedException>(() => server.Left);
			Assert.Throws<ObjectDisposedException>(() => server.CreateVeeDataContainer());
		}

		[Fact]
		public void WorksThroughAProxyFromAnotherAppDomain()
		{
			// The new domain reuses this domain's setup so it can load the test assembly.
			AppDomain domain = AppDomain.CreateDomain("VeeLibrary", null, AppDomain.CurrentDomain.SetupInformation);
			try
			{
				TestLibrary library = CreateIn(domain, m_file);
				Assert.True(RemotingServices.IsTransparentProxy(library));
				Assert.Equal("Sample", library.Name);
				Assert.Equal(new Complex(1, 2), library.RoundTrip(new Complex(1, 2)));
				library.Dispose();

				// A failure in the remote constructor arrives wrapped in a
				// TargetInvocationException, with the VeeException and its error number 700
				// inside.
				TargetInvocationException failure = Assert.Throws<TargetInvocationException>(() => CreateIn(domain, Path.Combine(m_dir, "Missing.vxe")));
				Assert.Equal(700, Assert.IsType<VeeException>(failure.InnerException).ErrorNumber);
			}
			finally
			{
				AppDomain.Unload(domain);
			}
		}

		private static TestLibrary CreateIn(AppDomain domain, string veeProgramPath)
		{
			// Calls the constructor that takes the library path, since the path is the only
			// argument passed.
			return (TestLibrary)domain.CreateInstanceAndUnwrap(typeof(TestLibrary).Assembly.FullName, typeof(TestLibrary).FullName, false, BindingFlags.Default, null, new object[] { veeProgramPath }, null, null);
		}
	}
}

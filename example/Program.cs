/*
 * Opens the library file named by the single command-line argument through a class derived from
 * VeeLibrary, then prints the library's name and path and the host's version and folder. It sets
 * the host window's place and size and reads them back, then sends a complex value, a complex
 * array, a waveform and a spectrum to the host form and back, printing each result. A VeeException
 * is printed as its error number and message with exit code 1, and a wrong argument count also
 * exits with 1.
 */
using System;
using Agilent.TMFramework.VeeInterop;

namespace Agilent.TMFramework.VeeInterop.Example
{
	/// <summary>
	/// The caller's part: a library derived from VeeLibrary, as a caller's code would write it.
	/// </summary>
	public class ExampleLibrary : VeeLibrary
	{
		public ExampleLibrary(string veeProgramPath) : base(veeProgramPath)
		{
		}

		public object SendAndReadBack(object value)
		{
			// Converts the value to the host's form and straight back, so the caller sees what
			// survives the round trip.
			return ConvertToClrType(ConvertToVeeType(value));
		}
	}

	public class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length != 1)
			{
				Console.WriteLine("Usage: Example.exe <library file>");
				return 1;
			}

			try
			{
				using (ExampleLibrary library = new ExampleLibrary(args[0]))
				{
					VeeCallServer server = library.VeeCallServer;
					Console.WriteLine("Library: {0} at {1}", library.Name, library.Path);
					Console.WriteLine("Host: version {0} in {1}", server.Version, server.InstallDir);

					server.Left = 100;
					server.Top = 50;
					server.Width = 640;
					server.Height = 480;
					Console.WriteLine("Window: left {0}, top {1}, width {2}, height {3}", server.Left, server.Top, server.Width, server.Height);

					Complex complex = (Complex)library.SendAndReadBack(new Complex(1, -2));
					Console.WriteLine("Complex: {0}", Format(complex));

					Complex[] array = (Complex[])library.SendAndReadBack(new Complex[] { new Complex(1, 2), new Complex(3, 4) });
					Console.WriteLine("Complex array: {0}, {1}", Format(array[0]), Format(array[1]));

					// Five points from 0 s spaced 0.25 s apart, so StopTime is 0 + 0.25 × 4 = 1 s.
					Waveform waveform = (Waveform)library.SendAndReadBack(new Waveform(new double[] { 0, 0.5, 1, 0.5, 0 }, 0, 0.25));
					Console.WriteLine("Waveform: {0} points from {1} s to {2} s", waveform.GetYData().Length, waveform.StartTime, waveform.StopTime);

					Spectrum spectrum = (Spectrum)library.SendAndReadBack(new Spectrum(new Complex[] { new Complex(3, 4), new Complex(0, 1) }, 1000, 500, MapType.Log));
					Complex[] lines = spectrum.GetYData();
					Console.WriteLine("Spectrum: {0} map from {1} Hz to {2} Hz, {3}, {4}", spectrum.GetMapType, spectrum.StartFrequency, spectrum.StopFrequency, Format(lines[0]), Format(lines[1]));
				}
			}
			catch (VeeException e)
			{
				Console.WriteLine("Error {0}: {1}", e.ErrorNumber, e.Message);
				return 1;
			}

			return 0;
		}

		private static string Format(Complex value)
		{
			return string.Format("({0:0.###}, {1:0.###})", value.Real, value.Imaginary);
		}
	}
}

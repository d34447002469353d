/*
 * Loads a VEE program library through the COM call server and gives derived classes access to it
 * and its user functions. It converts values and errors where the two sides meet. The constructor
 * creates the call server, loads the library and fetches its user functions. Dispose releases
 * every COM object held, and each accessor checks for disposal first. ConvertToVeeType turns
 * complex numbers, complex vectors, waveforms, spectra and container wrappers into native
 * containers, and ConvertToClrType maps native containers back. ConvertCOMExceptionToVeeException
 * turns dispatch-facility COM errors into VeeException.
 */
using System;
using System.Reflection;
using System.Collections;
using System.Threading;
using System.Diagnostics;
using AgilentCallableVEELib;
using System.IO;
using System.Runtime.InteropServices;

namespace Agilent.TMFramework.VeeInterop
{
	public abstract class VeeLibrary : MarshalByRefObject, IDisposable
	{
		/// <summary>
		/// The constructor and Dispose write trace lines only when this switch is set to Info or
		/// Verbose.
		/// </summary>
		private static TraceSwitch s_traceSwitch = new TraceSwitch("Agilent.TMFramework.VeeInterop.VeeLibrary", "Contoso T&M Framework Class Library Tracing");

		private CallServer m_callServer;
		private AgilentCallableVEELib.Library m_library;
		private Libraries m_libraries;
		private UserFunctions m_userFunctions;
		/// <summary>
		/// Cache that derived classes fill through UserFunctionsHashtable. Dispose casts each value
		/// to UserFunction, so any other value type there throws InvalidCastException during
		/// disposal.
		/// </summary>
		private Hashtable m_userFunctionsHashtable;
		private bool m_disposed;

		public VeeLibrary(string veeProgramPath)
		{
			if (s_traceSwitch.TraceInfo)
			{
				Thread currentThread = Thread.CurrentThread;
				Trace.WriteLine(string.Format("VeeLibrary - creating hashcode:{0} ({1}) on thread hashcode:{2} thread name:\"{3}\"", this.GetHashCode(), veeProgramPath, currentThread.GetHashCode(), currentThread.Name));
			}

			try
			{
				m_callServer = new CallServerClass();
				m_libraries = m_callServer.Libraries;

				// First, try to load the library with the path as specified.
				// This will handle absolute paths, and paths relative to the working directory.
				try
				{
					m_library = m_libraries.Load(veeProgramPath);
				}
				catch(COMException e)
				{
					// If we got back an error other than File Not Found,
					// or the path passed in was absolute, then just re-throw.
					if (System.IO.Path.IsPathRooted(veeProgramPath))
						throw;

					// Rooted paths were already rethrown above. Only a relative path that VEE
					// reports as error 700 goes on to the second attempt; any other error
					// propagates.
					VeeException veeException = ConvertCOMExceptionToVeeException(e) as VeeException;
					if (veeException == null || veeException.ErrorNumber != 700 /* File Not Found */)
						throw;
				}

				if (m_library == null)
				{
					// Next, try to load the library relative to the directory of the assembly that defines this type.
					// This is important for appdomains that are running within a server.
					// We're doing this because VEE's file load stuff will only load libraries
					// based on their working directory, whereas we need to load them based on the
					// loading assembly's directory.
					
					Assembly assembly = GetType().Assembly;
					// GetType returns the runtime type, so this is the directory of the assembly
					// that defines the concrete derived class.
					string dirName = System.IO.Path.GetDirectoryName(assembly.Location);
					string fullPath = System.IO.Path.Combine(dirName, veeProgramPath);
					// If this second load fails, the error reaches the outer catch like any other
					// COM error.
					m_library = m_libraries.Load(fullPath);
				}

				m_userFunctions = m_library.UserFunctions;
			}
			catch(COMException e)
			{
				try
				{
					// Releases whichever COM objects were created before the failure. The
					// hashtable is still null here, so only the four fields are released. Cleanup
					// errors are swallowed so the caller sees the load error.
					Dispose();
				}
				catch (Exception) { }

				// Dispatch-facility errors surface as VeeException. Other COM errors are rethrown
				// unchanged.
				Exception convertedException = ConvertCOMExceptionToVeeException(e);
				if (convertedException is VeeException)
					throw convertedException;
				
				throw;
			}

			// Allocated only after a successful load.
			m_userFunctionsHashtable = new Hashtable();

			if (s_traceSwitch.TraceInfo)
			{
				Thread currentThread = Thread.CurrentThread;
				Trace.WriteLine(string.Format("VeeLibrary - created hashcode:{0} on thread hashcode:{1} thread name:\"{2}\"", this.GetHashCode(), currentThread.GetHashCode(), currentThread.Name));
			}
		}

		public virtual void Dispose()
		{
			// Repeat calls do nothing, because m_disposed is set at the end of the first call.
			if (!m_disposed)
			{
				if (s_traceSwitch.TraceInfo)
				{
					Thread currentThread = Thread.CurrentThread;
					Trace.WriteLine(string.Format("VeeLibrary hashcode:{0} - disposing on thread hashcode:{1} thread name:\"{2}\"", this.GetHashCode(), currentThread.GetHashCode(), currentThread.Name));
				}

				// Release the COM objects associated with the UserFunction objects in the UserFunctionsHashtable.
				if (m_userFunctionsHashtable != null)
				{
					IDictionaryEnumerator enumerator = m_userFunctionsHashtable.GetEnumerator();
					while(enumerator.MoveNext())
					{
						UserFunction userFunction = (UserFunction)enumerator.Value;
						ReleaseComObjectHelper(userFunction);
					}

					m_userFunctionsHashtable.Clear();
					m_userFunctionsHashtable = null;
				}

				// Release all of the COM objects.
				ReleaseComObjectHelper(m_userFunctions);
				ReleaseComObjectHelper(m_library);
				ReleaseComObjectHelper(m_libraries);
				ReleaseComObjectHelper(m_callServer);

				// Releases run from the user functions up to the call server, the reverse of the
				// order in which the constructor obtained them. The fields are then cleared.
				m_userFunctions = null;
				m_library = null;
				m_libraries = null;
				m_callServer = null;

				m_disposed = true;

				if (s_traceSwitch.TraceInfo)
				{
					Thread currentThread = Thread.CurrentThread;
					Trace.WriteLine(string.Format("VeeLibrary hashcode:{0} - disposed on thread hashcode:{1} thread name:\"{2}\"", this.GetHashCode(), currentThread.GetHashCode(), currentThread.Name));
				}
			}
		}

		public VeeCallServer VeeCallServer
		{
			get
			{
				VerifyNotDisposed();
				// Returns a new wrapper on each call. The wrapper holds only this library and
				// reads through CallServer, so it fails after this library is disposed.
				return new VeeCallServer(this);
			}
		}

		public string Path
		{
			get
			{
				VerifyNotDisposed();
				return m_library.Path;
			}
		}

		public string Name
		{
			get
			{
				VerifyNotDisposed();
				return m_library.Name;
			}
		}

		#region Helper Methods

		private void VerifyNotDisposed()
		{
			if (m_disposed)
				throw new ObjectDisposedException(this.GetType().ToString());
		}

		/// <summary>
		/// Loops until the runtime wrapper's reference count reaches zero, so each wrapper is fully
		/// released even if it was handed out more than once. Objects that are not COM objects have
		/// no wrapper to release.
		/// </summary>
		private void ReleaseComObjectHelper(object obj)
		{
			if (obj != null && Marshal.IsComObject(obj))
			{
				while (Marshal.ReleaseComObject(obj) > 0);
			}
		}

		#endregion

		#region Protected Properties and Methods

		/// <summary>
		/// Internal so that the wrappers in this assembly can reach the native server. The disposal
		/// check makes them throw ObjectDisposedException after Dispose.
		/// </summary>
		internal CallServer CallServer
		{
			get
			{
				VerifyNotDisposed();
				return m_callServer;
			}
		}

		protected object Library
		{
			get
			{
				VerifyNotDisposed();
				return m_library;
			}
		}

		protected object UserFunctions
		{
			get
			{
				VerifyNotDisposed();
				return m_userFunctions;
			}
		}

		protected Hashtable UserFunctionsHashtable
		{
			get
			{
				VerifyNotDisposed();
				return m_userFunctionsHashtable;
			}
		}

		protected internal Exception ConvertCOMExceptionToVeeException(COMException ex)
		{
			const int facilityShift = 16;
			const int facilityDispatch = 4;
			// The mask drops the top three bits, and the shift leaves the facility. For example,
			// 0x800402BC masks to 0x000402BC and shifts to 4, which is the dispatch facility.
			int facility = (ex.ErrorCode & 0x1FFFFFFF) >> facilityShift;
			if (facility != facilityDispatch)
				return ex;

			const int baseErrorNumber = unchecked((int)0x80040000);
			// Subtracting the dispatch base leaves the low 16 bits as the VEE error number. For
			// example, 0x800402BC gives 0x2BC, which is 700.
			int errorNumber = ex.ErrorCode - baseErrorNumber;
			return new VeeException(errorNumber, ex.Message, ex);
		}

		protected object ConvertToVeeType(object arg)
		{
			object result = arg;

			// Only rank-1 arrays of Complex are converted. Every other array is returned
			// unchanged.
			if (arg is Array)
			{
				Array arr = arg as Array;
				if (arr.GetType().GetElementType() == typeof(Complex) && arr.Rank == 1)
				{
					Complex[] comps = (Complex[])arr;
					AgilentCallableVEELib.VeeDataContainer vdc = m_callServer.CreateVeeDataContainer();	
		
					int length = comps.Length;
					// Each row holds one value as real then imaginary, so three values give a 3 by
					// 2 array.
					double[,] data = new double[length,2];
					for (int i = 0; i < length; i++)
					{
						data[i,0] = comps[i].Real;
						data[i,1] = comps[i].Imaginary;
					}
					vdc.CreateComplex1DArray(data);
					result = vdc;
				}
			}
			else if (arg is VeeDataContainer)
			{
				// Automatically convert VeeDataContainer wrappers into VDCs.
				VeeDataContainer vdc = (VeeDataContainer)arg;
				// A wrapper is unwrapped to the native container it already holds, and no new
				// container is made.
				result = vdc.VDC;
			}
			else if (arg is Complex)
			{
				Complex c = (Complex)arg;
				AgilentCallableVEELib.VeeDataContainer vdc = m_callServer.CreateVeeDataContainer();
				vdc.CreateComplexScalar(c.Real, c.Imaginary);
				return vdc;
			}
			else if (arg is Waveform)
			{
				Waveform waveform = (Waveform)arg;
				// Only a start time of zero is accepted. The waveform is always sent with a linear
				// map.
				if (waveform.StartTime != 0)
					throw new UnsupportedValueConversionException(SR.GetString("Ex_WaveformStartTimeMustBeZero"));

				AgilentCallableVEELib.VeeDataContainer vdc = m_callServer.CreateVeeDataContainer();
				// The enum cast goes by numeric value, so the numbers in VeeMapType must match the
				// native enum.
				vdc.CreateWaveform(waveform.StartTime, waveform.StopTime, (AgilentCallableVEELib.VeeMapType)VeeMapType.Linear, waveform.GetYData());
				return vdc;
			}
			else if (arg is Spectrum)
			{
				Spectrum spectrum = (Spectrum)arg;
				AgilentCallableVEELib.VeeDataContainer vdc = m_callServer.CreateVeeDataContainer();
			
				AgilentCallableVEELib.VeeMapType veeMapType = (AgilentCallableVEELib.VeeMapType)VeeMapType.Linear;
				// Any map type other than Log is sent as linear.
				if (spectrum.GetMapType == MapType.Log)
					veeMapType = (AgilentCallableVEELib.VeeMapType)VeeMapType.Log;

				Complex[] spectrumDataYAxis = spectrum.GetYData();
				double[,] spectrumData = new double[spectrumDataYAxis.Length,2];

				for (int i = 0; i < spectrumDataYAxis.Length; i++)
				{
					// Each row is magnitude then phase, the polar form that ConvertToClrType reads
					// back through Complex.FromPolarComplex.
					spectrumData[i,0] = spectrumDataYAxis[i].GetMagnitude();
					spectrumData[i,1] = spectrumDataYAxis[i].GetPhase();
				}

				vdc.CreateSpectrum(spectrum.StartFrequency, spectrum.StopFrequency, veeMapType, spectrumData);

				return vdc;
			}

			return result;
		}

		protected object ConvertToClrType(object arg)
		{
			AgilentCallableVEELib.VeeDataContainer vdc = arg as AgilentCallableVEELib.VeeDataContainer;

			// Values that are not native containers pass through unchanged.
			if (vdc == null)
				return arg;

			// Complex containers with shapes other than scalar and 1-D fall through to the wrapper
			// at the end.
			if ((VeeDataType)vdc.DataType == VeeDataType.Complex)
			{
				if ((VeeDataShape)vdc.DataShape == VeeDataShape.Scalar)
				{
					object real = 0.0;
					object imaginary = 0.0;
					vdc.GetComplexScalar(ref real, ref imaginary);

					return new Complex((double)real, (double)imaginary);
				}
				else if ((VeeDataShape)vdc.DataShape == VeeDataShape.Array1D)
				{
					object boxedData = new double[0,0];
					vdc.GetComplex1DArray(ref boxedData);
					double[,] data = (double[,])boxedData;

					// The loop reads NumElements rows from the returned array, one complex value
					// per row.
					int numElements = vdc.NumElements;
					Complex[] comps = new Complex[numElements];

					for (int i = 0; i < numElements; i++)
					{
						comps[i].Real = data[i,0];
						comps[i].Imaginary = data[i,1];
					}
					return comps;
				}
			}
			else if ((VeeDataType)vdc.DataType == VeeDataType.Waveform)
			{
				double start, stopTime;
				object boxedStart = 0.0, boxedStopTime = 0.0, mapType = (AgilentCallableVEELib.VeeMapType)VeeMapType.None;
				object data = new double[0];
				// The ref arguments are seeded with values of the expected types and unboxed after
				// the call. A result of another type makes the casts below throw
				// InvalidCastException.
				vdc.GetWaveform(ref boxedStart, ref boxedStopTime, ref mapType, ref data);
				start = (double)boxedStart;
				stopTime = (double)boxedStopTime;
				double[] yaxis = (double[])data;

				// At least two points are needed, because the spacing below divides by the point
				// count minus one. A single point would divide by zero.
				if (yaxis.Length < 2)
				{
					string message = SR.GetString("Ex_WaveformLengthOneNotSupported");
					throw new UnsupportedValueConversionException(message);
				}

				// The spacing is the span over the number of intervals: start 0, stop 1 and 11
				// points give 0.1.
				double timeDelta = (stopTime - start) / (yaxis.Length - 1);

				return new Waveform(yaxis, start, timeDelta);
			}
			else if ((VeeDataType)vdc.DataType == VeeDataType.Spectrum)
			{
				double startFrequency, delta;
				object boxedStartFrequency = 0.0, boxedDelta = 0.0, mapType = (AgilentCallableVEELib.VeeMapType)VeeMapType.None;
				object data = new double[0,2];
				// Unlike GetWaveform, this returns the frequency step directly, so no spacing is
				// computed.
				vdc.GetSpectrum(ref boxedStartFrequency, ref boxedDelta, ref mapType, ref data);

				startFrequency = (double)boxedStartFrequency;
				delta = (double)boxedDelta;
				double[,] complexSpectrumPolar = (double[,])data;

				// As with waveforms, a spectrum with fewer than two rows is refused.
				if (complexSpectrumPolar.GetLength(0) < 2)
				{
					string message = SR.GetString("Ex_SpectrumLengthOneNotSupported");
					throw new UnsupportedValueConversionException(message);
				}

				Complex[] spectrumData = new Complex[complexSpectrumPolar.GetLength(0)];

				for (int i = 0; i < spectrumData.Length; i++)
				{
					spectrumData[i] = Complex.FromPolarComplex(complexSpectrumPolar[i,0], complexSpectrumPolar[i,1]);
				}

				MapType resultMapType = MapType.Linear;
				// Only Log maps to MapType.Log. Every other native map type yields Linear.
				if ((VeeMapType)(AgilentCallableVEELib.VeeMapType)mapType == VeeMapType.Log)
					resultMapType = MapType.Log;

				return new Spectrum(spectrumData, startFrequency, delta, resultMapType);
			}

			// Any other container is returned wrapped and bound to this library, so its later use
			// depends on this library staying undisposed.
			return new VeeDataContainer(this, vdc);
		}

		#endregion
	}
}

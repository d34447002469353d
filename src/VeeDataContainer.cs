using System;
using AgilentCallableVEELib;

namespace Agilent.TMFramework.VeeInterop
{
	#region Enumerated type VeeDataShape

	/// <summary>
	/// Values are compared with the container's DataShape after a direct cast, so they must stay in
	/// step with the native shape codes.
	/// </summary>
	public enum VeeDataShape
	{
		Scalar = 0,
		Array1D = 1,
		Array2D = 2,
		Array3D = 3,
		Array = 4,
		Any = 5
	}

	#endregion

	#region Enumerated type VeeDataType

	/// <summary>
	/// The numbers match the native type codes and are cast directly from the container's DataType,
	/// so they must not be renumbered; 9, 13 and 17 have no entry here.
	/// </summary>
	public enum VeeDataType
	{
		UInt8 = 18,
		Int16 = 1,
		Int32 = 2,
		Real32 = 3,
		Real64 = 4,
		Complex = 5,
		PComplex = 6,
		Text = 7,
		Nil = 8,
		Coord = 10,
		Enum = 11,
		Record = 12,
		Waveform = 14,
		Spectrum = 15,
		Object = 16,
		Any = 0
	}

	#endregion

	#region Enumerated type VeeMapType

	/// <summary>
	/// Cast to and from the native map type when building and reading waveforms and spectra, so the
	/// numbers must match it.
	/// </summary>
	public enum VeeMapType
	{
		None = 0,
		Linear = 1,
		Log = 2
	}

	#endregion

	#region Enumerated type VeeTerminalType

	public enum VeeTerminalType
	{
		DataInput = 0,
		ControlInput = 1,
		DataOutput = 2,
		ErrorOutput = 3
	}

	#endregion

	/// <summary>
	/// Wraps a native container and is bound to the library that made it.
	/// </summary>
	public class VeeDataContainer : MarshalByRefObject
	{
		private VeeLibrary m_parentLibrary;
		private AgilentCallableVEELib.VeeDataContainer m_vdc;

		/// <summary>
		/// Creates the native container through the library's call server, so a disposed library
		/// throws ObjectDisposedException.
		/// </summary>
		internal VeeDataContainer(VeeLibrary parentLibrary) : this(parentLibrary, parentLibrary.CallServer.CreateVeeDataContainer())
		{
		}

		internal VeeDataContainer(VeeLibrary parentLibrary, AgilentCallableVEELib.VeeDataContainer vdc)
		{
			m_parentLibrary = parentLibrary;
			m_vdc = vdc;
		}

		internal AgilentCallableVEELib.VeeDataContainer VDC
		{
			get
			{
				return m_vdc;
			}
		}
	}

}

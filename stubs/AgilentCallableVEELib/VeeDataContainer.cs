// A plain stand-in for the host program's data container, written from the callers in src/: it
// stores what a Create method was given and hands it back through the matching Get method.
using System;

namespace AgilentCallableVEELib
{
	public enum VeeMapType
	{
		None = 0,
		Linear = 1,
		Log = 2
	}

	public class VeeDataContainer
	{
		private const int complexType = 5;
		private const int waveformType = 14;
		private const int spectrumType = 15;
		private const int scalarShape = 0;
		private const int array1DShape = 1;

		private int m_dataType;
		private int m_dataShape;
		private int m_numElements;
		private double m_start;
		private double m_stop;
		private VeeMapType m_mapType;
		private object m_data;

		public int DataType
		{
			get
			{
				return m_dataType;
			}
		}

		public int DataShape
		{
			get
			{
				return m_dataShape;
			}
		}

		public int NumElements
		{
			get
			{
				return m_numElements;
			}
		}

		public void CreateComplexScalar(double real, double imaginary)
		{
			Store(complexType, scalarShape, 1, new double[] { real, imaginary });
		}

		public void GetComplexScalar(ref object real, ref object imaginary)
		{
			double[] parts = (double[])m_data;
			real = parts[0];
			imaginary = parts[1];
		}

		/// <summary>
		/// Each row of data holds one value: the real part, then the imaginary part.
		/// </summary>
		public void CreateComplex1DArray(object data)
		{
			Store(complexType, array1DShape, ((double[,])data).GetLength(0), data);
		}

		public void GetComplex1DArray(ref object data)
		{
			data = m_data;
		}

		public void CreateWaveform(double startTime, double stopTime, VeeMapType mapType, object data)
		{
			Store(waveformType, array1DShape, ((double[])data).Length, data);
			StoreAxis(startTime, stopTime, mapType);
		}

		/// <summary>
		/// Gives back the stop time that CreateWaveform was given.
		/// </summary>
		public void GetWaveform(ref object startTime, ref object stopTime, ref object mapType, ref object data)
		{
			startTime = m_start;
			stopTime = m_stop;
			mapType = m_mapType;
			data = m_data;
		}

		/// <summary>
		/// Each row of data holds one value in polar form: the magnitude, then the phase.
		/// </summary>
		public void CreateSpectrum(double startFrequency, double stopFrequency, VeeMapType mapType, object data)
		{
			Store(spectrumType, array1DShape, ((double[,])data).GetLength(0), data);
			StoreAxis(startFrequency, stopFrequency, mapType);
		}

		/// <summary>
		/// Gives back the frequency step between the points, not the stop frequency.
		/// </summary>
		public void GetSpectrum(ref object startFrequency, ref object delta, ref object mapType, ref object data)
		{
			startFrequency = m_start;
			delta = (m_stop - m_start) / (m_numElements - 1);
			mapType = m_mapType;
			data = m_data;
		}

		private void Store(int dataType, int dataShape, int numElements, object data)
		{
			m_dataType = dataType;
			m_dataShape = dataShape;
			m_numElements = numElements;
			m_data = data;
		}

		private void StoreAxis(double start, double stop, VeeMapType mapType)
		{
			m_start = start;
			m_stop = stop;
			m_mapType = mapType;
		}
	}
}

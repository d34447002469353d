/*
 * Holds a spectrum as a complex array with a start frequency, a step and a map type, and derives
 * the stop frequency from them. The array passed in is kept and handed back as is, so later
 * changes to it show through.
 */
using System;

namespace Agilent.TMFramework.VeeInterop
{
	public enum MapType
	{
		Linear,
		Log
	}

	/// <summary>
	/// Complex points spaced delta apart in frequency, from the start frequency on.
	/// </summary>
	[Serializable]
	public class Spectrum
	{
		private Complex[] m_yData;
		private double m_startFrequency;
		private double m_delta;
		private MapType m_mapType;

		public Spectrum(Complex[] yData, double startFrequency, double delta, MapType mapType)
		{
			m_yData = yData;
			m_startFrequency = startFrequency;
			m_delta = delta;
			m_mapType = mapType;
		}

		public double StartFrequency
		{
			get
			{
				return m_startFrequency;
			}
		}

		public double StopFrequency
		{
			get
			{
				// Two points from 1000 Hz with a step of 500 give 1000 + 500 × 1 = 1500 Hz.
				return m_startFrequency + m_delta * (m_yData.Length - 1);
			}
		}

		public MapType GetMapType
		{
			get
			{
				return m_mapType;
			}
		}

		public Complex[] GetYData()
		{
			return m_yData;
		}
	}
}

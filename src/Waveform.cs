using System;

namespace Agilent.TMFramework.VeeInterop
{
	/// <summary>
	/// Points spaced delta apart in time, from the start time on.
	/// </summary>
	[Serializable]
	public class Waveform
	{
		private double[] m_yData;
		private double m_startTime;
		private double m_delta;

		public Waveform(double[] yData, double startTime, double delta)
		{
			m_yData = yData;
			m_startTime = startTime;
			m_delta = delta;
		}

		public double StartTime
		{
			get
			{
				return m_startTime;
			}
		}

		public double StopTime
		{
			get
			{
				return m_startTime + m_delta * (m_yData.Length - 1);
			}
		}

		public double[] GetYData()
		{
			return m_yData;
		}
	}
}

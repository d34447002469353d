using System;

namespace Agilent.TMFramework.VeeInterop
{
	/// <summary>
	/// A value type, so arrays of it can be filled in place.
	/// </summary>
	[Serializable]
	public struct Complex
	{
		private double m_real;
		private double m_imaginary;

		public Complex(double real, double imaginary)
		{
			m_real = real;
			m_imaginary = imaginary;
		}

		public double Real
		{
			get
			{
				return m_real;
			}
			set
			{
				m_real = value;
			}
		}

		public double Imaginary
		{
			get
			{
				return m_imaginary;
			}
			set
			{
				m_imaginary = value;
			}
		}

		public double GetMagnitude()
		{
			return Math.Sqrt(m_real * m_real + m_imaginary * m_imaginary);
		}

		/// <summary>
		/// The phase in radians.
		/// </summary>
		public double GetPhase()
		{
			return Math.Atan2(m_imaginary, m_real);
		}

		public static Complex FromPolarComplex(double magnitude, double phase)
		{
			return new Complex(magnitude * Math.Cos(phase), magnitude * Math.Sin(phase));
		}
	}
}

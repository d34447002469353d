/*
 * Carries a numeric VEE error number along with the usual message and inner exception, and keeps
 * that number across serialization.
 */
using System;
using System.Runtime.Serialization;

namespace Agilent.TMFramework.VeeInterop
{
	[Serializable]
	public class VeeException : Exception
	{
		private int m_errorNumber;

		public VeeException(int errorNumber)
		{
			m_errorNumber = errorNumber;
		}

		public VeeException(int errorNumber, string message) : base(message)
		{
			m_errorNumber = errorNumber;
		}

		public VeeException(int errorNumber, string message, Exception inner) : base(message, inner)
		{
			m_errorNumber = errorNumber;
		}

		protected VeeException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// Reads the key that GetObjectData writes. A stream without that key makes GetInt32
			// throw a SerializationException.
			m_errorNumber = info.GetInt32("ErrorNumber");
		}

		public int ErrorNumber
		{
			get 
			{
				return m_errorNumber;
			}
		}

		// Serializes the error number for marshal by value
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("ErrorNumber", m_errorNumber);
		}
	}
}

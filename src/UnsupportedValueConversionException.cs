using System;

namespace Agilent.TMFramework.VeeInterop {
	/// <summary>
	/// Indicates that a Value cannot be converted to a .NET CLR value.
	/// </summary>
	[Serializable()]
	public class UnsupportedValueConversionException : System.Exception {
		/// <summary>
		/// Message falls back to the base Exception default text.
		/// </summary>
		public UnsupportedValueConversionException() {
		}
		public UnsupportedValueConversionException(string message) : base(message) {
		}
		/// <summary>
		/// Keeps the original failure as InnerException, so callers can see why conversion failed.
		/// </summary>
		public UnsupportedValueConversionException(string message, System.Exception inner) : base(message, inner) {
		}
	}
}

using System;
using System.Resources;

namespace Agilent.TMFramework.VeeInterop
{
	/// <summary>
	/// Reads the library's messages from the SR resources compiled into this assembly.
	/// </summary>
	internal sealed class SR
	{
		private static ResourceManager s_resources = new ResourceManager(typeof(SR).FullName, typeof(SR).Assembly);

		private SR()
		{
		}

		internal static string GetString(string name)
		{
			return s_resources.GetString(name);
		}
	}
}

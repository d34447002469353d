/*
 * Exposes the VEE call server of a VeeLibrary to its callers and derives from MarshalByRefObject,
 * so it can be used across application domains by reference. Each property reads or writes the
 * parent library's CallServer on every access, so no state is cached here. Once the library is
 * disposed, each access throws ObjectDisposedException. CreateVeeDataContainer makes a new
 * container bound to the same library.
 */
using System;
using System.Diagnostics;
using AgilentCallableVEELib;

namespace Agilent.TMFramework.VeeInterop
{
	public class VeeCallServer : MarshalByRefObject
	{
		/// <summary>
		/// Set once by the internal constructor. Every member goes through it to reach the native
		/// call server.
		/// </summary>
		private VeeLibrary m_parentLibrary;

		private VeeCallServer()
		{
		}

		internal VeeCallServer(VeeLibrary parentLibrary)
		{
			m_parentLibrary = parentLibrary;
		}

		public bool DebugEnabled
		{
			get
			{
				return m_parentLibrary.CallServer.Debug;
			}
			set
			{
				m_parentLibrary.CallServer.Debug = value;
			}
		}

		public int Height
		{
			get
			{
				return m_parentLibrary.CallServer.Height;
			}
			set
			{
				m_parentLibrary.CallServer.Height = value;
			}
		}

		public int Left
		{
			get
			{
				return m_parentLibrary.CallServer.Left;
			}
			set
			{
				m_parentLibrary.CallServer.Left = value;
			}
		}

		public string Path
		{
			get
			{
				return m_parentLibrary.CallServer.Path;
			}
		}

		public string InstallDir
		{
			get
			{
				return m_parentLibrary.CallServer.InstallDir;
			}
		}

		public int Top
		{
			get
			{
				return m_parentLibrary.CallServer.Top;
			}
			set
			{
				m_parentLibrary.CallServer.Top = value;
			}
		}

		public string Version
		{
			get
			{
				return m_parentLibrary.CallServer.Version;
			}
		}

		public int Width
		{
			get
			{
				return m_parentLibrary.CallServer.Width;
			}
			set
			{
				m_parentLibrary.CallServer.Width = value;
			}
		}

		public string IOConfigPath
		{
			get
			{
				return m_parentLibrary.CallServer.IOConfigPath;
			}
		}

		public VeeDataContainer CreateVeeDataContainer()
		{
			return new VeeDataContainer(m_parentLibrary);
		}	
	}
}

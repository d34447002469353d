// A plain stand-in for the host program's callable server, written from the callers in src/: it
// keeps the window settings that are set, describes itself from its own assembly, and loads any
// existing file as a library. It runs no library and has no user functions of its own.
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace AgilentCallableVEELib
{
	public class CallServer
	{
		private bool m_debug;
		private int m_height;
		private int m_left;
		private int m_top;
		private int m_width;
		private Libraries m_libraries = new Libraries();

		public bool Debug
		{
			get
			{
				return m_debug;
			}
			set
			{
				m_debug = value;
			}
		}

		public int Height
		{
			get
			{
				return m_height;
			}
			set
			{
				m_height = value;
			}
		}

		public int Left
		{
			get
			{
				return m_left;
			}
			set
			{
				m_left = value;
			}
		}

		public int Top
		{
			get
			{
				return m_top;
			}
			set
			{
				m_top = value;
			}
		}

		public int Width
		{
			get
			{
				return m_width;
			}
			set
			{
				m_width = value;
			}
		}

		public string Path
		{
			get
			{
				return GetType().Assembly.Location;
			}
		}

		public string InstallDir
		{
			get
			{
				return System.IO.Path.GetDirectoryName(Path);
			}
		}

		public string Version
		{
			get
			{
				return GetType().Assembly.GetName().Version.ToString();
			}
		}

		public string IOConfigPath
		{
			get
			{
				return InstallDir;
			}
		}

		public Libraries Libraries
		{
			get
			{
				return m_libraries;
			}
		}

		public VeeDataContainer CreateVeeDataContainer()
		{
			return new VeeDataContainer();
		}
	}

	public class CallServerClass : CallServer
	{
	}

	public class Libraries
	{
		/// <summary>
		/// Refuses a missing file as the host does: error 700, File Not Found, in the dispatch facility.
		/// </summary>
		public Library Load(string path)
		{
			if (!System.IO.File.Exists(path))
				throw new COMException("File not found: " + path, unchecked((int)0x800402BC));

			return new Library(System.IO.Path.GetFullPath(path));
		}
	}

	public class Library
	{
		private string m_path;
		private UserFunctions m_userFunctions = new UserFunctions();

		internal Library(string path)
		{
			m_path = path;
		}

		public string Path
		{
			get
			{
				return m_path;
			}
		}

		public string Name
		{
			get
			{
				return System.IO.Path.GetFileNameWithoutExtension(m_path);
			}
		}

		public UserFunctions UserFunctions
		{
			get
			{
				return m_userFunctions;
			}
		}
	}

	public class UserFunctions
	{
	}

	public class UserFunction
	{
	}
}

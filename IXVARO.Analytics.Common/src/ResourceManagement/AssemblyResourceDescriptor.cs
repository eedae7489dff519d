/*
 * Describes one embedded manifest resource of an assembly and reads its text.
 */
using System;
using System.IO;
using System.Reflection;

namespace IXVARO.Analytics.Common.ResourceManagement
{
	public class AssemblyResourceDescriptor : IResourceDescriptor
	{
		private readonly Assembly _assembly;
		private readonly String _name;

		internal AssemblyResourceDescriptor(Assembly assembly, string name)
		{
			_assembly = assembly;
			_name = name;
		}

		public Assembly Assembly
		{
			get { return _assembly; }
		}

		public String Name
		{
			get { return _name; }
		}

		public String ShortName
		{
			get
			{
				// Takes the second-to-last dot-separated part, so "Root.Data.stopwords.txt" gives
				// "stopwords". A name with no dot gives the whole name, because the index is
				// clamped to 0.
				var bits = _name.Split('.');
				return bits[Math.Max(bits.Length - 2, 0)];
			}
		}

		public String FullPath
		{
			get { return Assembly.FullName.TrimEnd('.') + "." + Name.TrimStart('.'); }
		}

		public String GetString()
		{
			// An unknown name makes the stream null, so the StreamReader constructor throws
			// ArgumentNullException.
			using (var stm = _assembly.GetManifestResourceStream(_name))
			using (var sr = new StreamReader(stm))
			{
				return sr.ReadToEnd();
			}
		}

		public override string ToString()
		{
			return _assembly.FullName + ": " + _name;
		}
	}
}

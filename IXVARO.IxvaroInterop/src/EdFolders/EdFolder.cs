/*
 * Holds a folder's numeric id and a name that must not be null; neither can change, and the id is
 * visible only inside this assembly.
 */
using System;

namespace IXVARO.IxvaroInterop.EdFolders
{
	public class EdFolder
	{
		private readonly int _id;

		private readonly string _name;

		public string Name => _name;

		internal int Id => _id;

		public EdFolder(int id, string name)
		{
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}
			_id = id;
			_name = name;
		}
	}
}

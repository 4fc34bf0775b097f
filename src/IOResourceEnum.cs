/*
 * Holds one resource entry's type and name, each as number and string.
 */
namespace IOSystem
{
	public class IOResourceEnum
	{
		public IOResourceEnum()
		{
		}

		public ulong TypeID;

		public string TypeString;

		public ulong NameID;

		public string NameString;
	}
}

using System.Runtime.InteropServices;

namespace Aksharamala
{
    /// Declaration of external functions for akskmap.dll
	public class AksFuncs
	{
		/// <summary>
		/// Returns a count of keymaps; how it relates to aksLoadKMaps is not shown here.
		/// </summary>
		[DllImport("akskmap.dll")]
		public static extern int aksGetKMapCount();
				
		[DllImport("akskmap.dll")]
		public static extern int aksLoadKMaps();
	}
}

namespace Keymap
{
	/// <summary>
	/// Types of keyboard maps
	/// </summary>
	public enum KMapTypes
	{
		/// <summary>
		/// A map that needs no reverse step when its keys are read.
		/// </summary>
		Regular,
		Reversliteraton
	};
}

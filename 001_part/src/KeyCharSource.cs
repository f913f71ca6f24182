/// <summary>
/// Returns a new eight-character array on each call, so a caller can alter or clear its copy
/// without affecting later calls.
/// </summary>
public sealed class KeyCharSource
{
	public static char[] GetKeyChars()
	{
		return new char[]
		{
			'K',
			'E',
			'Y',
			'_',
			'H',
			'E',
			'R',
			'E'
		};
	}
}

/*
 * Shared string constants; Space holds a single space character.
 */
namespace MELSALIO.OIP.Common.Core.Text
{
	public static class StringConstants
	{
		public const string Space = " ";
	}
}

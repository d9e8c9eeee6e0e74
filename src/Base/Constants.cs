/*
 * Holds a shared string constant under the MusicConverter.Base namespace.
 */
namespace MusicConverter.Base
{
	public class Constants
	{
		public const string MusicPrefix = "";
	}
}

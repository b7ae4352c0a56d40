/*
 * Holds the audio category names "bgm" and "se" as shared constants.
 */
namespace CRI
{
	public static class AtomAudioConfig
	{
		public const string Category_BGM = "bgm";
		public const string Category_SE = "se";
	}
}

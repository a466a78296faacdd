using UnityEngine;

namespace DarkTonic.MasterAudio {
    /// <summary>
    /// Helpers for preparing text before it is stored or written out as markup.
    /// </summary>
    public static class UtilStrings {
		public static string TrimSpace(string untrimmed) {
			// Null and empty input both give an empty string, so callers never receive null.
			if (string.IsNullOrEmpty(untrimmed)) {
				return string.Empty;
			}

			return untrimmed.Trim();
		}

		public static string ReplaceUnsafeChars(string source) {
			// Ampersands must be escaped first; otherwise the "&" in "&apos;" and "&quot;" added
			// below would become "&amp;apos;".
			source = source.Replace("&", "&amp;");
			source = source.Replace("'", "&apos;");
			source = source.Replace("\"", "&quot;");
			return source;
		}
	}
}

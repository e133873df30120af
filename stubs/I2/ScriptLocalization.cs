// Replacement for I2 Localization's ScriptLocalization (I2.Loc): a term reads as its text in the shipped table, else as the term itself.
using System.Collections.Generic;

namespace I2.Loc
{
	public static class ScriptLocalization
	{
		// Term → text of the current language, as a shipped language table would fill it. No table is shipped, so it stays empty.
		static readonly Dictionary<string, string> s_terms = new Dictionary<string, string>();

		public static string Get(string Term)
		{
			if (Term != null && s_terms.TryGetValue(Term, out string text))
				return text;
			return Term;
		}

		public static string GetFormat(string Term, params object[] args) { return string.Format(Get(Term), args); }
	}
}

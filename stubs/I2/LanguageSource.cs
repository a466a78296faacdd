// Stand-in for I2 Localization (I2.Loc.LanguageSource, LanguageData, TermData): the terms are read
// from the local terms file Data/I2Terms.csv (a "Key,<language>,<language>..." sheet, beside the
// program) instead of downloading the Google sheet; the import answers on a later frame, as the
// download did, and then raises Event_OnSourceLoaded. Lookups are real.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace I2.Loc
{
    public class LanguageData
    {
        public string Name;
    }

    public class TermData
    {
        public string Term;
        /// <summary>One translation per language of the source, in the source's language order.</summary>
        public string[] Languages;
    }

    public class LanguageSource : MonoBehaviour
    {
        private const string TERMS_FILE = "I2Terms.csv";

        public string Google_SpreadsheetKey;
        public string Google_SpreadsheetName;

        public List<LanguageData> mLanguages = new List<LanguageData>();
        public List<TermData> mTerms = new List<TermData>();

        public event Action<LanguageSource> Event_OnSourceLoaded;

        private readonly Dictionary<string, TermData> _termsByName = new Dictionary<string, TermData>();

        /// <summary>Stands in for the sheet download: the local terms file is the sheet.</summary>
        public void Import_Google(bool ForceUpdate)
        {
            UnityRuntime.RunLater(() =>
            {
                string path = Path.Combine(AppContext.BaseDirectory, "Data", TERMS_FILE);
                if (!File.Exists(path))
                {
                    Debug.LogError("I2 Localization: terms sheet '" + Google_SpreadsheetName + "' not found at " + path);
                    return;
                }
                Import_CSV(File.ReadAllText(path, Encoding.UTF8));
                Event_OnSourceLoaded?.Invoke(this);
            });
        }

        public int GetLanguageIndex(string language, bool AllowDiscartingRegion = true)
        {
            if (string.IsNullOrEmpty(language)) return -1;
            for (int i = 0; i < mLanguages.Count; i++)
                if (string.Equals(mLanguages[i].Name, language, StringComparison.OrdinalIgnoreCase)) return i;
            if (AllowDiscartingRegion)
            {
                // "English (Canada)" finds "English" and the other way round.
                string wanted = WithoutRegion(language);
                for (int i = 0; i < mLanguages.Count; i++)
                    if (string.Equals(WithoutRegion(mLanguages[i].Name), wanted, StringComparison.OrdinalIgnoreCase)) return i;
            }
            return -1;
        }

        public TermData GetTermData(string term, bool allowCategoryMistmatch = false)
        {
            if (string.IsNullOrEmpty(term)) return null;
            if (_termsByName.TryGetValue(term, out TermData data)) return data;
            if (allowCategoryMistmatch)
            {
                // Terms may be filed as "Category/Term": match on the part after the category.
                string bare = term.Substring(term.LastIndexOf('/') + 1);
                foreach (TermData candidate in mTerms)
                    if (candidate.Term.Substring(candidate.Term.LastIndexOf('/') + 1) == bare) return candidate;
            }
            return null;
        }

        private static string WithoutRegion(string language)
        {
            int bracket = language.IndexOf('(');
            return (bracket < 0 ? language : language.Substring(0, bracket)).Trim();
        }

        private void Import_CSV(string csv)
        {
            List<List<string>> rows = ReadCsv(csv);
            mLanguages.Clear();
            mTerms.Clear();
            _termsByName.Clear();
            if (rows.Count == 0) return;

            List<string> header = rows[0];
            for (int column = 1; column < header.Count; column++)
                mLanguages.Add(new LanguageData { Name = header[column] });

            for (int r = 1; r < rows.Count; r++)
            {
                List<string> row = rows[r];
                if (row.Count == 0 || string.IsNullOrEmpty(row[0])) continue;
                var term = new TermData { Term = row[0], Languages = new string[mLanguages.Count] };
                for (int l = 0; l < mLanguages.Count; l++)
                    term.Languages[l] = l + 1 < row.Count ? row[l + 1] : string.Empty;
                mTerms.Add(term);
                _termsByName[term.Term] = term;
            }
        }

        // RFC 4180: fields split by commas, quoted fields may hold commas, line breaks and "" for a quote.
        private static List<List<string>> ReadCsv(string csv)
        {
            var rows = new List<List<string>>();
            var row = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < csv.Length; i++)
            {
                char c = csv[i];
                if (quoted)
                {
                    if (c == '"' && i + 1 < csv.Length && csv[i + 1] == '"') { field.Append('"'); i++; }
                    else if (c == '"') quoted = false;
                    else field.Append(c);
                }
                else if (c == '"') quoted = true;
                else if (c == ',') { row.Add(field.ToString()); field.Clear(); }
                else if (c == '\n' || c == '\r')
                {
                    if (c == '\r' && i + 1 < csv.Length && csv[i + 1] == '\n') i++;
                    row.Add(field.ToString()); field.Clear();
                    rows.Add(row); row = new List<string>();
                }
                else field.Append(c);
            }
            if (field.Length > 0 || row.Count > 0) { row.Add(field.ToString()); rows.Add(row); }
            return rows;
        }
    }
}

/*
 * RawTextLookup keeps reviewed rows whose key is plain English rather than an @ key and contains
 * the two-character backslash-n escape, and whose value passes PatchEngine.Valid and contains a
 * Hangul syllable. TryTranslate serves only multi-line Korean-language requests from these rows.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace PoVKoreanAutoPatcher
{
    /// <summary>
    /// 다중 행 배지에는 PoV 영어 원본이 없으므로 기존 `@` 키 조회로 바꾸지 않는다.
    /// 인증된 원시 영어 문자열만의 ReturnsFirstArg 후위 결과를 인증된 한국어 값으로
    /// 대체한다. 실행 파일은 수정하지 않고 이미 인증된 한국어 줄바꿈 값에만 적용한다.
    /// </summary>
    public sealed class RawTextLookup
    {
        private readonly Dictionary<string, string> rows = new Dictionary<string, string>(StringComparer.Ordinal);

        public int Count { get { return rows.Count; } }

        public RawTextLookup(Dictionary<string, string> translations)
        {
            foreach (var pair in translations)
            {
                if (!pair.Key.StartsWith("@", StringComparison.Ordinal) &&
                    pair.Key.IndexOf("\\n", StringComparison.Ordinal) >= 0 &&
                    PatchEngine.Valid(pair.Key, pair.Value) && Regex.IsMatch(pair.Value, "[가-힣]"))
                {
                    // Stored values carry real line breaks, while keys keep the escaped form.
                    rows[pair.Key] = pair.Value.Replace("\\n", "\n");
                }
            }
        }

        public bool TryTranslate(string source, string language, bool raw, out string value)
        {
            value = null;
            // Raw requests, languages other than korean (in any letter case), null or empty text
            // and single-line text all miss without a lookup.
            if (raw || !string.Equals(language, "korean", StringComparison.OrdinalIgnoreCase) ||
                string.IsNullOrEmpty(source) || source.IndexOf('\n') < 0)
            {
                return false;
            }
            // CRLF is normalised first so it does not become an escaped carriage return; for
            // example "Fire\r\nDamage" turns into the key Fire, backslash, n, Damage, which
            // matches the stored form.
            var key = source.Replace("\r\n", "\n").Replace("\n", "\\n");
            return rows.TryGetValue(key, out value);
        }
    }
}

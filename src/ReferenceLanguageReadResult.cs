/*
 * Holds what reading one reference language file produced: rows under ordinal, case-sensitive
 * keys, plus public counters that start at zero.
 */
using System;
using System.Collections.Generic;

namespace PoVKoreanAutoPatcher;

/// <summary>
/// Rows read from a reference language file, with counts of conflicting keys
/// and malformed rows.
/// </summary>
public sealed class ReferenceLanguageReadResult
{
    public readonly Dictionary<string, string> Rows = new Dictionary<string, string>(StringComparer.Ordinal);
    public int ConflictingKeys;
    public int MalformedRows;
}

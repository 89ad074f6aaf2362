/*
 * Parses an enum value by name or number through Enum.TryParse, case-sensitively; false means no
 * match.
 */
using System;

public static class EnumCommon
{
    public static bool TryParse<T>(string value, out T result) where T : struct
    {
        return Enum.TryParse(value, out result);
    }
}

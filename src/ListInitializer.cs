/*
 * Builds lists pre-filled with count copies of one value, so callers can index slots directly.
 */
using System.Collections.Generic;
using System.Linq;

public static class ListInitializer
{
    public static List<T> RepeatedDefault<T>(int count)
    {
        return Repeated(default(T), count);
    }

    public static List<T> Repeated<T>(T value, int count)
    {
        // A negative count throws here.
        var list = new List<T>(count);
        list.AddRange(Enumerable.Repeat(value, count));

        return list;
    }

}

/*
 * Orders strings so that embedded numbers compare by value, which puts file9 before file10. Each
 * string is split into text and digit runs, and the split is cached for reuse.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class NaturalComparer : Comparer<string>, IDisposable
{
    Dictionary<string, string[]> table;

    public NaturalComparer()
    {
        this.table = new Dictionary<string, string[]>();
    }

    public void Dispose()
    {
        // After Dispose the cache is null, so Compare must not be called again.
        this.table.Clear();
        this.table = null;
    }

    public override int Compare(string x, string y)
    {
        if (x == y)
        {
            return 0;
        }

        string[] xparts;
        if (!this.table.TryGetValue(x, out xparts))
        {
            // Spaces are dropped, and the capturing group keeps digit runs as elements. 'file10'
            // gives file, 10 and an empty tail, while 'file9' gives file, 9 and an empty tail.
            // Index 1 then decides through PartCompare, where 10 > 9.
            xparts = Regex.Split(x.Replace(" ", string.Empty), "([0-9]+)");
            this.table.Add(x, xparts);
        }

        string[] yparts;
        if (!this.table.TryGetValue(y, out yparts))
        {
            yparts = Regex.Split(y.Replace(" ", string.Empty), "([0-9]+)");
            this.table.Add(y, yparts);
        }

        for (int i = 0; i < xparts.Length && i < yparts.Length; i++)
        {
            if (xparts[i] != yparts[i])
            {
                return PartCompare(xparts[i], yparts[i]);
            }
        }

        // When all shared parts are equal, the string with more parts sorts first.
        if (yparts.Length > xparts.Length)
        {
            return 1;
        }
        else if (xparts.Length > yparts.Length)
        {
            return -1;
        }

        return 0;

    }
    private static int PartCompare(string left, string right)
    {
        int x, y;
        // A part that is not an int, including a digit run too large for int, falls back to
        // string.CompareTo.
        if (!int.TryParse(left, out x))
        {
            return left.CompareTo(right);
        }

        if (!int.TryParse(right, out y))
        {
            return left.CompareTo(right);
        }

        return x.CompareTo(y);

    }
}

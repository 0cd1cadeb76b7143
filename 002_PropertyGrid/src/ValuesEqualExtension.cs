using System.Collections.Generic;

static class ValuesEqualExtension
{
    /// <summary>
    /// True when every value equals the expected value at its index (the expected values come as a list in the parameter).
    /// </summary>
    public static bool ValuesEqual(this object[] values, object parameter)
    {
        if (!(parameter is IList<object> expected) || expected.Count != values.Length)
            return false;

        for (int i = 0; i < values.Length; i++)
        {
            if (!Equals(values[i], expected[i]) && values[i]?.ToString() != expected[i]?.ToString())
                return false;
        }
        return true;
    }
}

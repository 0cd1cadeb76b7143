namespace Velmetix.Core
{
    public static class ValueFormatter
    {
        /// <summary>
        /// The value and its type, as a log message shows them.
        /// </summary>
        public static string GetErrorVariableString(object value)
        {
            return value == null ? "null" : "'" + value + "' (" + value.GetType().Name + ")";
        }
    }
}

/*
 * A single entry that maps a data-column text to the value used in its place when a data link is
 * mapped.
 */
using Velmetix.Core;

namespace Cocktail.Model;

[Serializable]
public class ValueMap : ModelBase
{
   [StringProperty("")]
   public string ColumnValue { get; set; } = string.Empty;

   public ValueMap()
   {
   }

   public ValueMap(string columnValue, object value)
   {
      ColumnValue = columnValue;
      Value = value;
   }

   [Velmetix.Core.Property("")]
   public object? Value { get; set; }
}

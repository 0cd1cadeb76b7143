/*
 * Wraps a single string as a model object and converts implicitly in both directions. A null
 * wrapper converts to a null string, and ToString returns the text itself.
 */
using Velmetix.Core;

namespace Cocktail.Model
{
    public class StringWrapper : ModelBase
    {
        string text;

        [PropertyAttribute("")]
        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                text = value;
            }
        }

        public override string ToString()
        {
            return Text;
        }

        public static implicit operator string(StringWrapper rhs)
        {
            return rhs?.Text;
        }

        /// <summary>
        /// A null string still produces a wrapper, whose Text is null.
        /// </summary>
        public static implicit operator StringWrapper(string rhs)
        {
            return new StringWrapper { Text = rhs };
        }
    }
}

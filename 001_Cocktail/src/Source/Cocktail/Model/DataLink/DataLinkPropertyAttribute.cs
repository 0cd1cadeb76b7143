/*
 * Base for the DataLink*PropertyAttribute classes. Its constructor sets fixed Editor and
 * ExtendedEditor keys, clears InnerConverter and turns AllowRecursion off. Subclass constructors
 * run afterwards and set their own inner editor, extended editor and converter over these
 * defaults.
 */
namespace Cocktail.Model
{
	using Velmetix.Core;
	using System;


	[AttributeUsage(AttributeTargets.Property)]
	public class DataLinkPropertyAttribute : PropertyAttribute
	{
		public DataLinkPropertyAttribute(string displayName) : base(displayName)
		{
			Editor = DataLinkPropertyAttribute_002.del12;
			ExtendedEditor = DataLinkPropertyAttribute_002.del13;
			InnerConverter = null;
			AllowRecursion = false;
		}


		public string InnerEditor
		{
			get { return _innerEditor; }
			set { _innerEditor = value; }
		}
		private string _innerEditor;

		public string InnerExtendedEditor
		{
			get { return _InnerExtendedEditor; }
			set { _InnerExtendedEditor = value; }
		}
		private string _InnerExtendedEditor;

		/// <summary>
		/// Stays null unless a subclass assigns a converter.
		/// </summary>
		public IPropertyTextConverter InnerConverter
		{
			get { return _innerConverter; }
			set { _innerConverter = value; }
		}
		private IPropertyTextConverter _innerConverter;
	}
}

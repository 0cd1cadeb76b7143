/*
 * An extended string attribute for command-line properties. Its description is built by
 * FileNameFormatter.DescribeCommandTokens, which is passed PerImage.
 */
using System;
using Velmetix.Core;
using Cocktail.Model.Export;

namespace Cocktail.Model
{
	[AttributeUsage(AttributeTargets.Property)]
	public class CommandLinePropertyAttribute : ExtendedStringPropertyAttribute
	{
		private bool mPerImage;

		public CommandLinePropertyAttribute(string displayName) : base(displayName) {}

		public bool PerImage { get => mPerImage; set => mPerImage = value; }

		public override string GetDescription() => Cocktail.Model.Export.FileNameFormatter.DescribeCommandTokens(PerImage);
	}
}

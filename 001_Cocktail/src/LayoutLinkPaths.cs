namespace Cocktail;

// Pieces of the binding paths DataLinkBinding builds to a layer's data link (Model.<Property>.<member of DataLink<T>>).

internal static class LayoutLinkValue
{
	public const string BindingValuePrefix = "Model.";
}

internal static class LayoutLinkType
{
	public const string BindingTypeSuffix = "." + Model.DataLink.nameOf.LinkType;
}

internal static class LayoutLinkDefault
{
	public const string BindingDefaultSuffix = "." + Model.DataLink.nameOf.DesignValue;
}

internal static class LayoutLinkFilter
{
	public const string BindingFilterSuffix = "." + Model.DataLink.nameOf.LinkedColumn;
}

internal static class LayoutLinkMapped
{
	public const string BindingMappedSuffix = ".ValueMap";
}

namespace Cocktail.Model.Data
{
	// Field separator of a CSV data source. Auto lets CsvReader detect it from the file.
	public enum CsvDelimiter
	{
		Auto,
		Comma,
		Semicolon,
		Tab,
		Space,
		Other
	}
}

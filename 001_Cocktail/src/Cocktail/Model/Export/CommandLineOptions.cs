/*
 * Holds two command-line strings that both default to empty. One is marked PerImage and is meant
 * to run after each image; the other is meant to run after the whole export.
 */
namespace Cocktail.Model.Export
{
	public class CommandLineOptions
	{
		private string postImageExport = string.Empty;
		private string postExport = string.Empty;

		public CommandLineOptions()
		{
		}

		[CommandLineProperty("Post Image Export", PerImage = true)]
		public string PostImageExport
		{
			get { return postImageExport; }
			set { postImageExport = value; }
		}

		[CommandLineProperty("Post Export")]
		public string PostExport
		{
			get { return postExport; }
			set { postExport = value; }
		}
	}
}

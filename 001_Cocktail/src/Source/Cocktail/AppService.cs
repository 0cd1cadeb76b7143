namespace Cocktail
{
	/// <summary>
	/// The service the session holds for the program (Globals.GetAppService/SetAppService).
	/// </summary>
	internal class AppServiceBase
	{
	}

	/// <summary>
	/// The program's own service, the one a session starts with.
	/// </summary>
	internal sealed class AppService : AppServiceBase
	{
	}
}

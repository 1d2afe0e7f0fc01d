namespace FollowerCore
{
	/// <summary>
	/// Settings that the application sets for the library.
	/// </summary>
	public static class AppSettings
	{
		public static bool IsSlice { get; set; }
	}
}

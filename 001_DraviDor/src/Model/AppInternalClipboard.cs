namespace DraviDor.Model
{
	/// <summary>
	/// Copied drawing objects or mask shapes, waiting for a paste.
	/// </summary>
	public static class AppInternalClipboard
	{
		public static object Data { get; set; }
	}
}

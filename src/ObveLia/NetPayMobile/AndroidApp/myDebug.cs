/*
 * Holds process-wide mutable static flags, defaulting to false, and a null server name.
 */
namespace ObveLia.NetPayMobile.AndroidApp
{
	public class myDebug
	{
		public static bool IsDebug = false;
		public static bool NoServer = false;
		public static string SelectedServer;
	}
}

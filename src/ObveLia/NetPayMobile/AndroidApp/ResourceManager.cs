/*
 * Exposes Android resource ids (drawables, colors, strings) and one style reference as static
 * properties, so callers go through this class instead of the generated Resource tables. ThemeName
 * is the one value that comes from the SOURCE constant; every other member reads a resource id
 * directly.
 */
using System;

namespace ObveLia.NetPayMobile.AndroidApp
{
	public static class ResourceManager
	{
		/// <summary>
		/// Compile-time theme choice; ThemeName returns its enum member name through ToString.
		/// </summary>
		private const Theme SOURCE = Theme.SmartPayroll;

		public const string APP_WITH_TABS_STYLE = "@style/myAppWithTabs";

		public static Int32 LoginBanner { get { return Resource.Drawable.ActivityLoginBanner; } }

		public static Int32 Flag { get { return Resource.Drawable.Flag; } }

		public static int TextColor { get { return Resource.Color.TextColor; } }

		public static Int32 Button { get { return Resource.Drawable.Button; } }

		/// <summary>
		/// ButtonGo, ButtonAlert, ButtonStop and ButtonDecline all return the same drawable id as
		/// Button, so giving one of them its own look means editing only that getter.
		/// </summary>
		public static Int32 ButtonGo { get { return Resource.Drawable.Button; } }

		public static Int32 ButtonAlert { get { return Resource.Drawable.Button; } }

		public static Int32 ButtonStop { get { return Resource.Drawable.Button; } }

		public static Int32 ButtonDecline { get { return Resource.Drawable.Button; } }

		/// <summary>
		/// BrandName reads the string resource appname, which is a different entry from app_name
		/// used by AppName.
		/// </summary>
		public static Int32 BrandName { get { return Resource.String.appname; } }

		public static Int32 AppName { get { return Resource.String.app_name; } }

		public static Int32 BrandWebsite { get { return Resource.String.brandwebsite; } }

		public static Int32 Banner { get { return Resource.Drawable.NavBar; } }

		public static Int32 PinInput { get { return Resource.Drawable.PinInput; } }

		/// <summary>
		/// Read from the Drawable table, not the Color table, even though it is used as a text
		/// color.
		/// </summary>
		public static Int32 PinpadKeyTextColor { get { return Resource.Drawable.PinpadKeyTextColor; } }

		public static Int32 PinpadKeyLine { get { return Resource.Drawable.PinpadKeyLine; } }

		public static Int32 Backspace { get { return Resource.Drawable.Backspace; } }

		public static Int32 MenuBanner { get { return Resource.Drawable.MenuBanner; } }

		public static String ThemeName { get { return SOURCE.ToString(); } }

		public static Int32 NormalPayColor { get { return Resource.Color.NormalPayColor; } }

		public static Int32 NormalPayCircle { get { return Resource.Drawable.normalpaycircle; } }

		public static Int32 ManualPayColor { get { return Resource.Color.ManualPayColor; } }

		public static Int32 ManualPayCircle { get { return Resource.Drawable.manualpaycircle; } }

		public static Int32 MainColor { get { return Resource.Color.MainColor; } }

		public static Int32 NormalPayStatus1 { get { return Resource.Drawable.normalpaystatus1; } }

		public static Int32 NormalPayStatus2 { get { return Resource.Drawable.normalpaystatus2; } }

		public static Int32 ManualPayStatus1 { get { return Resource.Drawable.manualpaystatus1; } }

		public static Int32 ManualPayStatus2 { get { return Resource.Drawable.manualpaystatus2; } }

		public static Int32 NormalPayUnderline { get { return Resource.Drawable.normalpayunderline; } }

		public static Int32 ManualPayUnderline { get { return Resource.Drawable.manualpayunderline; } }

		public static Int32 ListDividerColor { get { return Resource.Color.ListDividerColor; } }

		public static Int32 BackgroundColor { get { return Resource.Color.BackgroundColor; } }

		/// <summary>
		/// Returns a Color id (MainColor), not a drawable like the other button properties.
		/// </summary>
		public static Int32 DialogButton { get { return Resource.Color.MainColor; } }
	}
}

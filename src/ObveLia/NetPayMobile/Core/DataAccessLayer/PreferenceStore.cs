/*
 * Device settings kept in Android shared preferences. Each key is stored under its enum name,
 * every value is a string, and every change is committed synchronously before the method returns.
 */
using Android.App;
using Android.Content;
using ObveLia.NetPayMobile.Core.DataAccessLayer.Contracts;

namespace ObveLia.NetPayMobile.Core.DataAccessLayer
{
	/// <summary>
	/// Keeps each preference under its key's name in the app's private shared preferences.
	/// </summary>
	public class PreferenceStore : IPreferenceStore
	{
		private const string PreferencesName = "NetPayMobilePreferences";

		private ISharedPreferences Preferences
		{
			// The preferences are fetched from the application context on every access rather than
			// held in a field.
			get { return Application.Context.GetSharedPreferences(PreferencesName, FileCreationMode.Private); }
		}

		public string GetDevicePreference(PreferenceStoreKey key)
		{
			// A key that was never saved, or was deleted, gives null.
			return Preferences.GetString(key.ToString(), null);
		}

		public void SaveDevicePreference(PreferenceStoreKey key, string value)
		{
			Preferences.Edit().PutString(key.ToString(), value).Commit();
		}

		public void DeleteDevicePreference(PreferenceStoreKey key)
		{
			Preferences.Edit().Remove(key.ToString()).Commit();
		}

		public void DeleteAllDevicePreferences()
		{
			// This clears only the NetPayMobilePreferences file, not other preference files.
			Preferences.Edit().Clear().Commit();
		}
	}
}

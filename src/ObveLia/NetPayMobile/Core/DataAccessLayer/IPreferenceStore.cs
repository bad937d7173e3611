/*
 * Defines the keys for per-device preferences and a contract to read, save and delete string
 * values under those keys, one at a time or all at once.
 */
namespace ObveLia.NetPayMobile.Core.DataAccessLayer
{
	public enum PreferenceStoreKey {
		DeviceId,
		LastLoggedInUsername,
		IsPinSet,
        Roles
	}
}

namespace ObveLia.NetPayMobile.Core.DataAccessLayer.Contracts
{
	public interface IPreferenceStore
	{
		string GetDevicePreference(PreferenceStoreKey key);
		void SaveDevicePreference(PreferenceStoreKey key, string value);
		void DeleteDevicePreference (PreferenceStoreKey key);
		void DeleteAllDevicePreferences();
	}
}

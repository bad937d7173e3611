/*
 * Base for managers: holds the preference store that subclasses set in their constructors and
 * reads the saved roles string from it.
 */
using ObveLia.NetPayMobile.Core.BusinessLayer.Managers.Contracts;
using ObveLia.NetPayMobile.Core.DataAccessLayer.Contracts;
using ObveLia.NetPayMobile.Core.DataAccessLayer;

namespace ObveLia.NetPayMobile.Core.BusinessLayer.Managers
{
    public class BaseManager : IBaseManager
    {
        protected IPreferenceStore _preferenceStore;

        public string GetUserRoles()
        {
            return _preferenceStore.GetDevicePreference(PreferenceStoreKey.Roles);
        }
    }
}

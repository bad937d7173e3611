/*
 * Base contract shared by managers: the current user's roles as one string.
 */
namespace ObveLia.NetPayMobile.Core.BusinessLayer.Managers.Contracts
{
    public interface IBaseManager
    {
        string GetUserRoles();
    }
}

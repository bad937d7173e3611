namespace ObveLia.NetPayMobile.Core.ServiceAccessLayer.Contracts
{
    /// <summary>
    /// Common base of the service contracts; it declares no members.
    /// </summary>
    public interface IBaseService
    {
    }
}

/*
 * Names the two payment summary tabs: normal pays and manual pays.
 */
namespace ObveLia.NetPayMobile.AndroidApp.Activities.PayGroups.PaymentSummary
{
    public enum Tab
    {
        NormalPays,
        ManualPays
    }
}

/*
 * Four kinds an amount can be tagged with: credit, debit, plain number or none.
 */
namespace ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels.PayGroups.PaymentSummary
{
    public enum AmountType
    {
        Credit,
        Debit,
        Number,
        None
    }
}

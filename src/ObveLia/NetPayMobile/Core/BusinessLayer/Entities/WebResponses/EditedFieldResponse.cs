namespace ObveLia.NetPayMobile.Core.BusinessLayer.Entities.WebResponses
{
    /// <summary>
    /// Reply to the save and clear calls: the pay packet that was changed or made.
    /// </summary>
    public class EditedFieldResponse : BaseResponse
    {
        public int PayPacketId { get; set; }
    }
}

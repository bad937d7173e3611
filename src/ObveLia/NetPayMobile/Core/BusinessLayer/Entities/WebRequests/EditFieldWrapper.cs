/*
 * Request body pairing a list of edited pay fields with a DcDate string.
 */
using System.Collections.Generic;

namespace ObveLia.NetPayMobile.Core.BusinessLayer.Entities.WebRequests
{
    public class EditFieldWrapper
    {
        public List<EditedField> ChangesMade { get; set; }
        public string DcDate { get; set; }
    }
}

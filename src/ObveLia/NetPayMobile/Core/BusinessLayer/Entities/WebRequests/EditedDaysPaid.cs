/*
 * Request body carrying a decimal DaysPaid value, the field changes made and a DcDate string.
 */
using System.Collections.Generic;

namespace ObveLia.NetPayMobile.Core.BusinessLayer.Entities.WebRequests
{
    public class EditedDaysPaid
    {
        public List<EditedField> ChangesMade { get; set; }
        public decimal DaysPaid { get; set; }

        /// <summary>
        /// Starts ChangesMade as an empty list rather than null.
        /// </summary>
        public EditedDaysPaid()
        {
            ChangesMade = new List<EditedField>();
        }

        public string DcDate { get; set; }
    }
}

/*
 * Base class for the payment summary screens. It holds the pay group, pay period, employee and pay
 * packet identifiers, plus a list of packets to clear, and each property raises a change
 * notification when it is set. Derived view models use these values to decide what to load, and
 * use the helpers below to trim typed decimals and to add or remove packets in the clear list.
 */
namespace ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels.PayGroups.PaymentSummary
{
    public class BasePaymentSummaryViewModel : BaseViewModel
    {
        private string _payGroupId;
        public string PayGroupId
        {
            get
            {
                return _payGroupId;
            }
            set
            {
                _payGroupId = value;
                RaisePropertyChanged(() => PayGroupId);
            }
        }

        private bool _isManualPay;
        public bool IsManualPay
        {
            get
            {
                return _isManualPay;
            }
            set
            {
                _isManualPay = value;
                RaisePropertyChanged(() => IsManualPay);
            }
        }

        private string _payPeriod;
        public string PayPeriod
        {

            get
            {
                return _payPeriod;
            }
            set
            {
                _payPeriod = value;
                RaisePropertyChanged(() => PayPeriod);
            }
        }

        private int _employeeId;
        public int EmployeeId
        {
            get
            {
                return _employeeId;
            }
            set
            {
                _employeeId = value;
                RaisePropertyChanged(() => EmployeeId);
            }
        }

        private int _payPacketId;
        public int PayPacketId
        {
            get
            {
                return _payPacketId;
            }
            set
            {
                _payPacketId = value;
                RaisePropertyChanged(() => PayPacketId);
            }
        }

        /// <summary>
        /// Not created here; a derived constructor has to assign it before EmployeeChecked runs,
        /// because that method uses it without a null check.
        /// </summary>
        private ClearPayListWrapper _clearPayList;
        public ClearPayListWrapper ClearPayList
        {
            get
            {
                return _clearPayList;
            }
            set
            {
                _clearPayList = value;
                RaisePropertyChanged(() => ClearPayList);
            }
        }

        /// <summary>
        /// Sent as a navigation parameter: validateFields sends FieldValidation, and the pay
        /// details screen sends RequestSave from its leave flow.
        /// </summary>
        public enum UIAction
        {
            FieldValidation,
            RequestSave
        }

        protected void validateFields(string navName)
        {
            RequestNavigation(navName, BasePaymentSummaryViewModel.UIAction.FieldValidation);
        }

        /// <summary>
        /// Cuts surplus characters off the string form, so it truncates rather than rounds. For
        /// 12.3456 with dpLen 2, dpIdx is 2 and dpCount is 4, so two characters are dropped and
        /// "12.34" is parsed. Values without a '.' in their string form, or with at most dpLen
        /// decimals, come back unchanged.
        /// </summary>
        protected decimal GetFormattedDecimal(decimal value, int dpLen)
        {
            string valueStr = value.ToString();
            int dpIdx = valueStr.IndexOf('.');
            int dpCount = valueStr.Length - (dpIdx + 1);
            if (dpIdx != -1 && dpCount > dpLen)
            {
                return decimal.Parse(valueStr.Substring(0, valueStr.Length - (dpCount - dpLen)));
            }
            return value;
        }

        /// <summary>
        /// Only text with a non-empty part after the '.' is parsed and trimmed, so "3.14159" at 2
        /// places becomes "3.14", while "5" and "5." are returned as typed.
        /// </summary>
        protected string GetFormattedDecimalStr(string valueStr, int dpLen)
        {
            string[] parts = valueStr.Split('.');
            if (parts.Length >= 2)
            {
                if (parts[1].Length > 0)
                {
                    return GetFormattedDecimal(decimal.Parse(valueStr), dpLen).ToString();
                }
            }
            return valueStr;
        }

        /// <summary>
        /// Adds the packet when it is absent and removes it when it is present; an id of -1 is
        /// ignored in both branches.
        /// </summary>
        public void EmployeeChecked(int payPacketId)
        {
            if (!ClearPayList.Contains(payPacketId) && payPacketId != -1)
            {
                ClearPayList.PayPackets.Add(new PayPacket(payPacketId));
            }
            else
            {
                if (payPacketId != -1)
                {
                    ClearPayList.Remove(payPacketId);
                }

            }
        }
    }
}

/*
 * Holds one pay run for the process-and-authorise screen and submits it. Assigning PayRun
 * recomputes every flag and the selected DC date from that run, so PayRun must be set to a
 * non-null value before SubmitCommand runs. SubmitCommand sends the group, period end, selected DC
 * date and manual-pay choice through IPayGroupsManager, then returns to Landing after a success
 * alert.
 */
using System;
using Cirrious.MvvmCross.ViewModels;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.WebResponses;
using ObveLia.NetPayMobile.Core.BusinessLayer.Managers.Contracts;
using ObveLia.NetPayMobile.Globalisation;

namespace ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels.PayGroups
{
	public class ProcessAndAuthoriseViewModel : BaseViewModel
	{
		public const string NavName = "ProcessAndAuthorise";

		private bool _isManualPayHidden;
		private bool _isPayTypeSelectable;
		private bool _isDcDateEditable;
		private bool _isManualPay;
		private DateTime? _selectedDcDate;
		private PayGroupsResponse _payRun;
		private readonly IPayGroupsManager _payGroupsManager;
		/// <summary>
		/// This sentinel is compared by exact string equality, so the same value written in any
		/// other format counts as a real date and gets parsed.
		/// </summary>
		private const string BlankDcDate = "0001-01-01T00:00:00";

		public bool IsManualPayHidden
		{
			get { return _isManualPayHidden; }
			set
			{
				_isManualPayHidden = value;
				RaisePropertyChanged(() => IsManualPayHidden);
			}
		}

		public bool IsPayTypeSelectable
		{
			get { return _isPayTypeSelectable; }
			set
			{
				_isPayTypeSelectable = value;
				RaisePropertyChanged(() => IsPayTypeSelectable);
			}
		}

		public bool IsDcDateEditable
		{
			get { return _isDcDateEditable; }
			set
			{
				_isDcDateEditable = value;
				RaisePropertyChanged(() => IsDcDateEditable);
			}
		}

		public bool IsManualPay
		{
			get { return _isManualPay; }
			set
			{
				_isManualPay = value;
				RaisePropertyChanged(() => IsManualPay);
			}
		}

		public DateTime? SelectedDcDate
		{
			get { return _selectedDcDate; }
			set
			{
				_selectedDcDate = value;
				RaisePropertyChanged(() => SelectedDcDate);
				// SelectedDcDateDisplay is derived from this field, so its change is raised here
				// too.
				RaisePropertyChanged(() => SelectedDcDateDisplay);
			}
		}

		public string SelectedDcDateDisplay
		{
			get
			{
				if (_selectedDcDate != null)
				{
					return _selectedDcDate.Value.ToString("ddd, dd MMM yyyy");
				}

				return "Please select date";
			}
		}

		public PayGroupsResponse PayRun
		{
			get { return _payRun; }
			set
			{
				_payRun = value;
				RaisePropertyChanged(() => PayRun);

				SetupFlags();
			}
		}

		private void SetupFlags()
		{
			// Example: both runs NotProcessed, with 0 manual DC and 2 manual non-DC pays, gives
			// editable, selectable, manual pay on and not hidden. If the normal run is processed,
			// the first three become false, but the manual pay option stays visible.
			IsDcDateEditable = PayRun.ManualPayRunStatus == (int)PayRunStatus.NotProcessed &&
				PayRun.NormalPayRunStatus == (int)PayRunStatus.NotProcessed;

			IsPayTypeSelectable = PayRun.ManualPayRunStatus == (int)PayRunStatus.NotProcessed &&
				PayRun.NormalPayRunStatus == (int)PayRunStatus.NotProcessed &&
				(PayRun.NoOfManualPaysDc > 0 || PayRun.NoOfManualPaysNonDc > 0);

			// Manual pay is on by default only when manual pays exist and neither run is
			// processed yet.
			IsManualPay = (PayRun.NoOfManualPaysDc > 0 || PayRun.NoOfManualPaysNonDc > 0) &&
				PayRun.NormalPayRunStatus == (int)PayRunStatus.NotProcessed &&
				PayRun.ManualPayRunStatus == (int)PayRunStatus.NotProcessed;

			IsManualPayHidden = PayRun.NoOfManualPaysDc == 0 && PayRun.NoOfManualPaysNonDc == 0;

			// DcDate wins over NextDcDateTime; when both equal the sentinel, the date is cleared
			// and the display falls back to its prompt text.
			if (PayRun.DcDate != BlankDcDate)
			{
				SelectedDcDate = DateTime.Parse(PayRun.DcDate);
			}
			else if(PayRun.NextDcDateTime != BlankDcDate)
			{
				SelectedDcDate = DateTime.Parse(PayRun.NextDcDateTime);
			}
			else
			{
				SelectedDcDate = null;
			}
		}

		public ProcessAndAuthoriseViewModel(IPayGroupsManager payGroupsManager)
		{
			_payGroupsManager = payGroupsManager;
		}

		public MvxCommand SubmitCommand
		{
			get
			{
				// A new command is built on each read, with no CanExecute condition.
				return new MvxCommand(async () =>
					{
						try
							{
							IsLoading = true;

							// "s" is the sortable yyyy-MM-ddTHH:mm:ss form; with no date selected,
							// an empty string is sent instead.
							string selectedDcDate = SelectedDcDate == null ? string.Empty : SelectedDcDate.Value.ToString("s");

							var response = await _payGroupsManager.ProcessAndAuthorisePayrun(PayRun.PayGroupId, PayRun.PayPeriodEndDate, selectedDcDate, IsManualPay);

							IsLoading = false;

							if (IsResponseOkAndHandleError(response))
							{
								await ShowAlertAsync(response.Data.Message);
								RequestNavigation(NavLanding, null);
							}
						}
						catch (Exception ex)
							{
							IsLoading = false;
							HandleUncaughtException(ex);
						}
					});
			}
		}
	}
}

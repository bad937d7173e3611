/*
 * List adapter that fills one LeaveBalanceItem row per LeaveSummary, with the leave name and a
 * formatted balance. GetBalanceText picks the format. It uses the flat Balance and Unit unless the
 * leave-in-weeks flag is on and Balances holds at least three entries. In that case it combines
 * the hours-or-days balance and the weeks balance read from Balances.
 */
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using NetPayMobile.Core.Shared;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.WebResponses;

namespace ObveLia.NetPayMobile.AndroidApp.Adapters
{
    /// <summary>
    /// One row per leave balance: the name, and the balance with its unit. With leave in weeks,
    /// the balance comes from Balances (hours or days, and weeks where given).
    /// </summary>
    public class LeaveBalancesAdapter : BaseAdapter
    {
        private readonly Activity activity;
        private readonly List<LeaveSummary> leaveBalances;

        public LeaveBalancesAdapter(Activity activity, List<LeaveSummary> leaveBalances)
        {
            this.activity = activity;
            this.leaveBalances = leaveBalances;
        }

        public override int Count
        {
            get { return leaveBalances.Count; }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            // This always returns null. Rows are read straight from leaveBalances by position in
            // GetView.
            return null;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A recycled row is reused when the list passes one; otherwise a new row is inflated
            // with no parent.
            var view = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.LeaveBalanceItem, null);
            var leave = leaveBalances[position];

            view.FindViewById<TextView>(Resource.Id.leaveBalanceName).Text = leave.Name;
            view.FindViewById<TextView>(Resource.Id.leaveBalanceValue).Text = GetBalanceText(leave);

            return view;
        }

        private static string GetBalanceText(LeaveSummary leave)
        {
            // Any failed condition falls back to the flat format. For example, Balance 7.5 with
            // Unit Days gives "7.50 Days".
            if (!GlobalFlags.UseLeaveInWeeks || leave.Balances == null || leave.Balances.Count < 3)
            {
                return leave.Balance.ToString("0.00") + " " + leave.Unit;
            }

            var balance = leave.Balances.GetBalance();
            var weeks = leave.Balances.GetWeeksBalance();
            if (balance == null)
            {
                // Only weeks are known here, so weeks 2 gives "2.00 Weeks". When neither value is
                // known, the row shows an empty string.
                return weeks == null ? string.Empty : weeks.Value.ToString("0.00") + " Weeks";
            }

            var text = balance.Value.ToString("0.00") + " " + leave.Balances.GetUnit();
            // For example, a balance of 37.5 with GetUnit giving Hours and weeks of 1 gives "37.50
            // Hours (1.00 Weeks)". Without weeks it gives "37.50 Hours".
            return weeks == null ? text : text + " (" + weeks.Value.ToString("0.00") + " Weeks)";
        }
    }
}

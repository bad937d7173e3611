/*
 * Feeds an Android expandable list with pay summary headings and their sub-headings. It inflates
 * one parent row per heading and one child row per sub-heading. All data comes from the heading
 * list given at construction. The activity is cast to EmployeePayDetailsActivity and supplies
 * layouts, strings, colors and drawables. Drawing a group also updates that activity's
 * expandedGroups collection, and drawing a child consults its ViewModel for read-only status.
 * Group and child ids are simply their positions.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using ObveLia.NetPayMobile.AndroidApp;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels.PayGroups.PaymentSummary;

namespace ObveLia.NetPayMobile.AndroidApp.Activities.PayGroups.PaymentSummary
{
    class ExpandableListAdapter : BaseExpandableListAdapter
    {
        private List<ExpandableListViewHeading> groupHeadings;
        private EmployeePayDetailsActivity activity;

        /// <summary>
        /// The cast throws InvalidCastException if any other Activity type is passed. The list is
        /// stored by reference, so later changes to it show up in the adapter.
        /// </summary>
        public ExpandableListAdapter(Activity activity, List<ExpandableListViewHeading> groupHeadings)
        {
            this.groupHeadings = groupHeadings;
            this.activity = (EmployeePayDetailsActivity)activity;
        }

        public override Java.Lang.Object GetChild(int groupPosition, int childPosition)
        {
            // Returns the sub-heading's Title rather than the sub-heading itself. ElementAt throws
            // if either position is out of range.
            return groupHeadings.ElementAt(groupPosition).SubHeadings.ElementAt(childPosition).Title;
        }

        public override long GetChildId(int groupPosition, int childPosition)
        {
            // The id is the position within its group, so children of different groups share ids
            // such as 0, 1, 2.
            return childPosition;
        }

        public override int GetChildrenCount(int groupPosition)
        {
            // A heading whose SubHeadings is null counts as having zero children, so expanding it
            // shows nothing.
            if (groupHeadings.ElementAt(groupPosition).SubHeadings != null)
                return groupHeadings.ElementAt(groupPosition).SubHeadings.Count;

            else
                return 0;
        }

        public override bool IsChildSelectable(int groupPosition, int childPosition)
        {
            return true;
        }

        public override Java.Lang.Object GetGroup(int groupPosition)
        {
            return groupHeadings.ElementAt(groupPosition).Title;
        }

        public override long GetGroupId(int groupPosition)
        {
            return groupPosition;
        }

        public override int GroupCount
        {
            get { return groupHeadings.Count; }
        }

        public override View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent)
        {
            var title = groupHeadings.ElementAt(groupPosition).Title;
            var subheadings = groupHeadings.ElementAt(groupPosition).SubHeadings;
            var totalAmount = groupHeadings.ElementAt(groupPosition).TotalAmount;

            if (convertView == null)
                convertView = activity.LayoutInflater.Inflate(Resource.Layout.EmployeePayDetailsParentView, null);

            // Keeps activity.expandedGroups in step with what is drawn. The Contains check stops
            // duplicates: drawing group 2 expanded twice leaves a single 2. Drawing it collapsed
            // removes it.
            if (isExpanded && !activity.expandedGroups.Contains(groupPosition))
                activity.expandedGroups.Add(groupPosition);
            else if (!isExpanded)
                activity.expandedGroups.Remove(groupPosition);

            var groupTitle = convertView.FindViewById<TextView>(Resource.Id.EmployeePayDetailsParentView_TitleTextView);
            groupTitle.Text = title;

            var groupTotalAmount = convertView.FindViewById<TextView>(Resource.Id.EmployeePayDetailsParentView_TotalAmountTextView);

            // The exact title "Add Leave Item" shows a string resource in the amount column
            // instead of a currency total.
            if (title == "Add Leave Item")
                groupTotalAmount.Text = activity.GetString(Resource.String.EmployeePayDetailsParentView_AddLeaveItemHeader);
            else
                groupTotalAmount.Text = totalAmount.ToString("C2");

            var groupArrow = convertView.FindViewById<ImageView>(Resource.Id.EmployeePayDetailsParentView_ArrowImageView);

            // The arrow is chosen in order. Expanded with sub-headings gives an up arrow and Tag
            // "expanded". Collapsed with sub-headings gives a dropdown and Tag "collapsed". The
            // add-leave heading without sub-headings gets an add icon. Anything else is cleared
            // with resource 0, so a reused row drops its old icon.
            if (isExpanded & subheadings != null)
            {
                groupArrow.SetImageResource(Resource.Drawable.EmployeePayDetailsParentListView_Up);
                groupTitle.Tag = "expanded";
            }
            else if (subheadings != null)
            {
                groupArrow.SetImageResource(Resource.Drawable.EmployeePayDetailsParentListView_Dropdown);
                groupTitle.Tag = "collapsed";
            }
            else if (title == "Add Leave Item")
            {
                groupArrow.SetImageResource(Resource.Drawable.EmployeePayDetailsParentListView_Add);
            }
            else
                groupArrow.SetImageResource(0);

            // Only debit headings that have sub-headings get ManualPayColor; every other heading
            // uses NormalPayColor.
            if (subheadings != null && groupHeadings.ElementAt(groupPosition).AmountType == AmountType.Debit)
                groupTotalAmount.SetTextColor(activity.Resources.GetColor(ResourceManager.ManualPayColor));
            else
                groupTotalAmount.SetTextColor(activity.Resources.GetColor(ResourceManager.NormalPayColor));

            return convertView;
        }

        public override View GetChildView(int groupPosition, int childPosition, bool isExpanded, View convertView, ViewGroup parent)
        {
            var childSubHeading = groupHeadings.ElementAt(groupPosition).SubHeadings.ElementAt(childPosition);
            var childAmount = childSubHeading.Amount;

            if(convertView == null)
                convertView = activity.LayoutInflater.Inflate(Resource.Layout.EmployeePayDetailsChildView, null);

            TextView title = convertView.FindViewById<TextView>(Resource.Id.EmployeePayDetailsChildView_TitleTextView);          
            TextView amount = convertView.FindViewById<TextView>(Resource.Id.EmployeePayDetailsChildView_AmountTextView);
            TextView suffix = convertView.FindViewById<TextView>(Resource.Id.EmployeePayDetailsChildView_SuffixTextView);
            ImageView imageView = convertView.FindViewById<ImageView>(Resource.Id.EmployeePayDetailsChildView_EditImageView);

            // The edit icon appears only for an editable sub-heading when the user is not
            // read-only. Otherwise it is cleared so a recycled row does not keep it.
            if (childSubHeading.IsEditable && !activity.ViewModel.IsUserReadOnly())
            {
                imageView.SetImageResource(Resource.Drawable.EmployeePayDetailsChildListView_EditIcon);
            }
            else
                imageView.SetImageResource(0);

            // Non-Number amounts are shown as currency with the suffix badge visible, and a null
            // amount becomes empty text. Credit uses the normal color and circle. Any other
            // non-Number type uses the manual ones.
            if (childSubHeading.AmountType != AmountType.Number)
            {
                suffix.Visibility = ViewStates.Visible;
                amount.Text = childAmount == null ? String.Empty : childAmount.Value.ToString("C2");


                if (childSubHeading.AmountType == AmountType.Credit)
                {
                    amount.SetTextColor(activity.Resources.GetColor(ResourceManager.NormalPayColor));
                    suffix.Background = activity.Resources.GetDrawable(ResourceManager.NormalPayCircle);
                }
                else
                {
                    amount.SetTextColor(activity.Resources.GetColor(ResourceManager.ManualPayColor));
                    suffix.Background = activity.Resources.GetDrawable(ResourceManager.ManualPayCircle);
                }
            }
            else 
            {
                // Number amounts use "G" general formatting, with no currency symbol, e.g. 7.5
                // shows as 7.5. Setting the suffix to Gone removes it from the layout entirely.
                amount.SetTextColor(activity.Resources.GetColor(Resource.Color.EmployeePayDetailsChildListView_Number));
                suffix.Visibility = ViewStates.Gone;
                amount.Text = childAmount == null ? String.Empty : childAmount.Value.ToString("G");
            }

            title.Text = childSubHeading.Title;

            return convertView;
        }

        public override bool HasStableIds
        {
            get
            {
                return true;
            }
        }
    }
}

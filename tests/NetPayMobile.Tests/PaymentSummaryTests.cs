/*
 * Drives the payment summary and pay details screens through an AppSession whose Device returns
 * each screen as text, and checks the view models directly where no screen is needed. The UI tests
 * all start with OpenSummary, which logs in, dismisses the PIN offer and loads the summary for one
 * pay group. From there a test opens rows by index, expands groups and taps children to reach the
 * edit screens. ConfirmDcDate finishes the date step that some saves pass through. Each using
 * block is a fresh session, so edits made in one test never carry into another.
 */
using System;
using System.Globalization;
using System.Linq;
using Cirrious.CrossCore.Converters;
using ObveLia.NetPayMobile.AndroidApp.Activities.PayGroups.PaymentSummary;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels.Converters;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels.PayGroups.PaymentSummary;
using Xunit;

namespace NetPayMobile.Tests
{
	/// <summary>Payment summary jobs: payment summary, employee pay details, edit pay, edit days paid, and the rules under them.</summary>
	public class PaymentSummaryTests
	{
		/// <summary>
		/// The device loads this asset URL directly, and its query picks the pay group and pay
		/// period, so the tests reach the summary without tapping through the pay groups page.
		/// </summary>
		private const string SummaryUrl = "file:///android_asset/Web/PayGroups.html?launchPaymentSummary=1001&payPeriod=2026-12-13T00:00:00";

		/// <summary>Logs in, declines the PIN offer and takes the pay groups page's payment-summary action for group 1001.</summary>
		private static string OpenSummary(AppSession app, string user = "alice")
		{
			app.LogIn(user);
			// Declining with NegativeButton ("Maybe later") closes the Setup PIN dialog that a
			// first password login raises, so the summary URL is loaded on a bare pay groups page.
			app.Device.Click("NegativeButton");
			return app.Device.Url(SummaryUrl);
		}

		/// <summary>Confirms the EditDcDateActivity open on the screen with the given date.</summary>
		private static string ConfirmDcDate(AppSession app, string date)
		{
			// The save menu item comes first, then the date is picked, then the confirm button.
			// The text view is checked against the picked date, parsed invariantly and printed in
			// New Zealand English as "ddd, dd MMM yyyy".
			app.Device.Menu("save_dc_date_menu");
			Assert.Contains("[edit_dc_date_textview] TextView \"" + DateTime.Parse(date, CultureInfo.InvariantCulture).ToString("ddd, dd MMM yyyy", new CultureInfo("en-NZ")) + "\"", app.Device.Pick(date));
			return app.Device.Click("ConfirmEditDCDateButton");
		}

		/// <summary>
		/// The cast throws if any other activity is on top, so call this only while the pay details
		/// screen is showing.
		/// </summary>
		private static EmployeePayDetailsViewModel DetailsViewModel(AppSession app) => ((EmployeePayDetailsActivity)app.Device.CurrentActivity).ViewModel;

		[Fact]
		public void PaymentSummaryListsPaysSelectsAndClearsTicked()
		{
			// Alice's session, where the summary offers selection and clearing.
			using (var app = new AppSession())
			{
				var screen = OpenSummary(app);
				Assert.Contains("PaymentSummaryActivity", screen);
				Assert.Contains("tabs: *[0] \"Normal Pays\" | [1] \"Manual Pays\"", screen);
				Assert.Contains("row 0: [employeeName] \"Aroha Ngata\"  [employeeAmmount] \"965.93\"", screen);
				Assert.Contains("row 6: [employeeName] \"Grace Hill\"  [employeeAmmount] \"Unpaid\"", screen);
				// No clear action is offered until selection mode is on.
				Assert.DoesNotContain("action_clear_selections", screen);

				// Select all enters selection mode with checkboxes shown but unticked.
				screen = app.Device.Menu("action_select_all");
				Assert.Contains("row 0: [checkbox] CheckBox unchecked", screen);
				// Clearing with nothing ticked only shows a toast and changes no data.
				Assert.Contains("toast: \"No employees selected. No pays cleared.\"", app.Device.Menu("action_clear_selections"));
				Assert.DoesNotContain("[checkbox]", app.Device.Menu("action_select_none"));

				// A long press on the list is the other way into selection mode.
				Assert.Contains("row 6: [checkbox] CheckBox unchecked", app.Device.LongPress("PaymentSummaryListView"));
				screen = app.Device.Menu("action_select_all_four");
				// All seven rows, paid or unpaid, get ticked. "CheckBox checked" is not a
				// substring of "CheckBox unchecked", so only ticked rows are counted.
				Assert.Equal(7, screen.Split('\n').Count(l => l.Contains("[checkbox] CheckBox checked")));
				screen = app.Device.Menu("action_clear_selections");
				Assert.Contains("[Title] TextView \"Confirm Clear Selection\"", screen);
				// Unpaid rows have no packet: only the three normal packets go.
				Assert.Contains("[Message] TextView \"3 pays have been cleared.\"", app.Device.Click("PositiveButton"));
				// Reloaded with only manual pays left, so the manual tab opens first.
				screen = app.Device.Click("OkButton");
				Assert.Contains("tabs: [0] \"Normal Pays\" | *[1] \"Manual Pays\"", screen);
				Assert.Contains("row 0: [employeeName] \"Daniel Evans\"  [employeeAmmount] \"396.00\"", screen);
				// The manual tab now holds only its two rows. The normal tab shows its employees
				// as Unpaid, and Aroha's 965.93 is gone from the screen.
				Assert.Contains("2 rows", screen);
				Assert.Contains("\"Unpaid\"", app.Device.Tab(0));
				Assert.DoesNotContain("965.93", app.Device.Screen());
			}
			using (var app = new AppSession())
			{
				// Bob's session offers no selection on the summary.
				var screen = OpenSummary(app, "bob");
				// Carriage returns are stripped, and the newline right after home proves home is
				// the only menu entry, so the selection actions are absent.
				Assert.Contains("menu: home\n", screen.Replace("\r", ""));
				Assert.DoesNotContain("[checkbox]", app.Device.LongPress("PaymentSummaryListView"));
			}
		}

		[Fact]
		public void EmployeePayDetailsShowGroupsClearPayAndSaveUnpaidEmployee()
		{
			using (var app = new AppSession())
			{
				OpenSummary(app);
				// Row 1 opens Ben Carter's pay details.
				var screen = app.Device.Item("PaymentSummaryListView", 1);
				Assert.Contains("EmployeePayDetailsActivity \"Pay Details\"", screen);
				Assert.Contains("[EmployeePayDetails_Name] TextView \"Ben Carter\"", screen);
				// Net Pay is the credit groups less deductions: 641.25 + 427.50 + 200.00 + 37.50 −
				// 228.59 = 1,077.66. Add Leave Item and Net Pay have no collapse tag, and Add
				// Leave Item shows "Add" in place of an amount.
				var groups = new[] { "Normal Pay\" tag \"collapsed\"  [EmployeePayDetailsParentView_TotalAmountTextView] \"$641.25\"", "Leave\" tag \"collapsed\"  [EmployeePayDetailsParentView_TotalAmountTextView] \"$427.50\"",
					"Add Leave Item\"  [EmployeePayDetailsParentView_TotalAmountTextView] \"Add\"", "One Off Payments\" tag \"collapsed\"  [EmployeePayDetailsParentView_TotalAmountTextView] \"$200.00\"",
					"Allowances\" tag \"collapsed\"  [EmployeePayDetailsParentView_TotalAmountTextView] \"$37.50\"", "Deductions\" tag \"collapsed\"  [EmployeePayDetailsParentView_TotalAmountTextView] \"$228.59\"",
					"Net Pay\"  [EmployeePayDetailsParentView_TotalAmountTextView] \"$1,077.66\"" };
				for (var i = 0; i < groups.Length; i++)
				{
					Assert.Contains("group " + i + ": [EmployeePayDetailsParentView_TitleTextView] \"" + groups[i], screen);
				}
				screen = app.Device.Group("expandableListView", 0);
				Assert.Contains("group 0 (expanded)", screen);
				Assert.Contains("child 0/0: [EmployeePayDetailsChildView_TitleTextView] \"Days Paid\"  [EmployeePayDetailsChildView_AmountTextView] \"3\"", screen);
				Assert.Contains("child 0/1: [EmployeePayDetailsChildView_TitleTextView] \"Ordinary Hours\"  [EmployeePayDetailsChildView_AmountTextView] \"$641.25\"", screen);
				// A second tap on the same group collapses it again.
				Assert.DoesNotContain("child 0/0", app.Device.Group("expandableListView", 0));

				// For a paid employee the footer clears the pay. Confirming returns to the summary
				// with the row now Unpaid.
				screen = app.Device.Click("ListFooter_Button");
				Assert.Contains("[Message] TextView \"Are you sure you want to clear pay?\"", screen);
				screen = app.Device.Click("PositiveButton");
				Assert.Contains("PaymentSummaryActivity", screen);
				Assert.Contains("row 1: [employeeName] \"Ben Carter\"  [employeeAmmount] \"Unpaid\"", screen);

				// Row 5 is unpaid, so its footer offers Save. Saving first demands Days Paid, then
				// a DC date.
				screen = app.Device.Item("PaymentSummaryListView", 5);
				Assert.Contains("\"Finn Gray\"", screen);
				Assert.Contains("footer: [ListFooter_Button] Button \"Save\"", screen);
				screen = app.Device.Click("ListFooter_Button");
				Assert.Contains("[Title] TextView \"Unpaid Employee\"", screen);
				Assert.Contains("[Message] TextView \"Please fill in Days Paid first\"", screen);
				Assert.Contains("EditAmountActivity \"Edit Days Paid\"", app.Device.Click("OkButton"));
				app.Device.Type("plainText", "4");
				Assert.Contains("EditDcDateActivity", app.Device.Click("btnSaveEditAmount"));
				screen = ConfirmDcDate(app, "2026-12-16");
				Assert.Contains("\"Finn Gray\"", screen);
				Assert.Contains("footer: [ListFooter_Button] Button \"Clear Pay\"", screen);
				// Once saved, the employee has a pay packet and the footer switches to Clear Pay.
				Assert.True(DetailsViewModel(app).PayPacketId >= 5104);
				Assert.Contains("\"Normal Pay\" tag \"collapsed\"  [EmployeePayDetailsParentView_TotalAmountTextView] \"$846.15\"", screen);
				// Going back shows the new pay on Finn's summary row.
				Assert.Contains("row 5: [employeeName] \"Finn Gray\"  [employeeAmmount] \"672.69\"", app.Device.Back());
			}
		}

		[Fact]
		public void EditPayRecomputesTotalAndSavesWithOrWithoutDcDate()
		{
			using (var app = new AppSession())
			{
				OpenSummary(app);
				app.Device.Item("PaymentSummaryListView", 0);
				app.Device.Group("expandableListView", 0);
				// Child 1 of group 0 for Aroha is her salary line, which opens the pay editor.
				var screen = app.Device.Child("expandableListView", 0, 1);
				Assert.Contains("EditPayActivity \"Edit Salary\"", screen);
				// Salary shows "$" between quantity and rate; the allowance editor below shows
				// "×".
				Assert.Contains("[multiply_symbol] TextView \"$\"", screen);
				Assert.Contains("[edit_total] TextView \"$720.00\"", screen);
				// Each typed quantity or rate recomputes the total at once, before any save.
				Assert.Contains("[edit_total] TextView \"$540.00\"", app.Device.Type("edit_quantity", "18"));
				Assert.Contains("[edit_total] TextView \"$360.00\"", app.Device.Type("edit_rate", "800"));
				// An empty rate blocks the save behind a dialog. After OK the rate is typed again
				// and the save goes through.
				app.Device.Type("edit_rate", "");
				Assert.Contains("[Message] TextView \"Please ensure that all fields are filled in\"", app.Device.Click("save_button"));
				app.Device.Click("OkButton");
				app.Device.Type("edit_rate", "800");
				screen = app.Device.Click("save_button");
				Assert.Contains("child 0/1: [EmployeePayDetailsChildView_TitleTextView] \"Salary\"  [EmployeePayDetailsChildView_AmountTextView] \"$360.00\"", screen);
				// The saved salary changes the other groups too, and Net Pay drops to 679.73.
				Assert.Contains("\"Deductions\" tag \"collapsed\"  [EmployeePayDetailsParentView_TotalAmountTextView] \"$175.27\"", screen);
				Assert.Contains("\"Net Pay\"  [EmployeePayDetailsParentView_TotalAmountTextView] \"$679.73\"", screen);

				app.Device.Group("expandableListView", 3);
				screen = app.Device.Child("expandableListView", 3, 0);
				Assert.Contains("EditPayActivity \"Edit Tool Allowance\"", screen);
				Assert.Contains("[multiply_symbol] TextView \"×\"", screen);
				// For an allowance the rate field is labelled Quantity. Saving quantity 2 gives
				// Allowances $30.00 and leaves that group expanded.
				Assert.Contains("[edit_rate_label] TextView \"Quantity\"", screen);
				app.Device.Type("edit_quantity", "2");
				Assert.Contains("\"Allowances\" tag \"expanded\"  [EmployeePayDetailsParentView_TotalAmountTextView] \"$30.00\"", app.Device.Click("save_button"));

				// Ben Carter's packet has no DC date yet: the save goes through EditDcDateActivity.
				app.Device.Back();
				app.Device.Item("PaymentSummaryListView", 1);
				app.Device.Group("expandableListView", 0);
				screen = app.Device.Child("expandableListView", 0, 1);
				// Ben's hours are worth 855 / 30 = 28.50 each. His original Ordinary Hours 641.25
				// is 22.5 × 28.50.
				Assert.Contains("[edit_rate_label] TextView \"Hours\"", screen);
				Assert.Contains("[edit_total] TextView \"$855.00\"", app.Device.Type("edit_quantity", "30"));
				Assert.Contains("EditDcDateActivity", app.Device.Click("save_button"));
				screen = ConfirmDcDate(app, "2026-12-17");
				Assert.Contains("\"Normal Pay\" tag \"collapsed\"  [EmployeePayDetailsParentView_TotalAmountTextView] \"$855.00\"", screen);
				Assert.Contains("\"Net Pay\"  [EmployeePayDetailsParentView_TotalAmountTextView] \"$1,254.00\"", screen);
				// The date picked in the DC step is kept on the details data as TempDcDate.
				Assert.Equal(new DateTime(2026, 12, 17), DetailsViewModel(app).EmployeePayDetails.Data.TempDcDate);
			}
		}

		[Fact]
		public void EditDaysPaidSavesWithOrWithoutDcDate()
		{
			using (var app = new AppSession())
			{
				OpenSummary(app);
				app.Device.Item("PaymentSummaryListView", 1);
				app.Device.Group("expandableListView", 0);
				// Child 0 of group 0 is Days Paid, which opens the single-amount editor.
				var screen = app.Device.Child("expandableListView", 0, 0);
				Assert.Contains("EditAmountActivity \"Edit Days Paid\"", screen);
				Assert.Contains("[plainText] EditText \"3\"", screen);
				// An empty amount blocks the save with an Empty Field dialog.
				app.Device.Type("plainText", "");
				screen = app.Device.Click("btnSaveEditAmount");
				Assert.Contains("[Title] TextView \"Empty Field\"", screen);
				Assert.Contains("[Message] TextView \"Please fill the empty field\"", screen);
				app.Device.Click("OkButton");
				app.Device.Type("plainText", "4");
				// The first save on this packet asks for a DC date.
				Assert.Contains("EditDcDateActivity", app.Device.Click("btnSaveEditAmount"));
				ConfirmDcDate(app, "2026-12-18");
				screen = app.Device.Group("expandableListView", 0);
				Assert.Contains("child 0/0: [EmployeePayDetailsChildView_TitleTextView] \"Days Paid\"  [EmployeePayDetailsChildView_AmountTextView] \"4\"", screen);
				// Four days give 855.00, which is 30 hours × 28.50, so one day counts as 7.5 hours
				// here.
				Assert.Contains("\"Ordinary Hours\"  [EmployeePayDetailsChildView_AmountTextView] \"$855.00\"", screen);

				// Now that the packet has a DC date, the save goes straight to the server.
				app.Device.Back();
				app.Device.Item("PaymentSummaryListView", 1);
				app.Device.Group("expandableListView", 0);
				app.Device.Child("expandableListView", 0, 0);
				app.Device.Type("plainText", "2.5");
				// This time no date step appears. 2.5 days is 18.75 hours × 28.50 = 534.375, which
				// is shown as 534.38.
				screen = app.Device.Click("btnSaveEditAmount");
				Assert.Contains("\"Days Paid\"  [EmployeePayDetailsChildView_AmountTextView] \"2.5\"", screen);
				Assert.Contains("\"Ordinary Hours\"  [EmployeePayDetailsChildView_AmountTextView] \"$534.38\"", screen);
				Assert.Equal(5002, DetailsViewModel(app).PayPacketId);
			}
		}

		[Fact]
		public void EditPayStandardQuantityPerFrequencyAndSalaryProration()
		{
			// StandardQuantity is hours in one pay period. Weekly is 7.5 × 5 = 37.5, fortnightly
			// is twice that at 75, and monthly is four weeks at 150.
			var vm = new EditPayViewModel(null) { HoursPerDay = 7.5m, DaysPerWeek = 5, Name = "Salary" };
			vm.PayFrequency = "W";
			Assert.Equal(37.5m, vm.StandardQuantity);
			vm.PayFrequency = "F";
			Assert.Equal(75m, vm.StandardQuantity);
			vm.PayFrequency = "M";
			Assert.Equal(150m, vm.StandardQuantity);
			// An unknown frequency keeps the last standard quantity.
			vm.PayFrequency = "X";
			Assert.Equal(150m, vm.StandardQuantity);

			vm.PayFrequency = "M";
			// For Salary the total is prorated against the standard quantity: 3000 × 75 / 150 =
			// 1,500.00.
			vm.EditRateString = "3000";
			vm.EditQuantityString = "75";
			Assert.Equal("$1,500.00", vm.EditTotal);
			// For Ordinary Hours the total is plain rate × quantity: 3000 × 7.5 = 22,500.00.
			vm.Name = "Ordinary Hours";
			vm.EditQuantityString = "7.5";
			Assert.Equal("$22,500.00", vm.EditTotal);
		}

		[Fact]
		public void EditPayDecimalsAndCapsPerPayType()
		{
			// For a normal pay type the rate keeps four decimals, truncated not rounded (12.345678
			// gives 12.3456), and is capped at 999999.99. The quantity keeps two decimals (7.555
			// gives 7.55) and is capped at 999.99.
			var pay = new EditPayViewModel(null) { Name = "Ordinary Hours" };
			pay.EditRateString = "12.345678";
			Assert.Equal("12.3456", pay.EditRateString);
			Assert.Equal(12.3456m, pay.EditRate);
			pay.EditRateString = "1000000";
			Assert.Equal("999999.99", pay.EditRateString);
			pay.EditQuantityString = "7.555";
			Assert.Equal("7.55", pay.EditQuantityString);
			pay.EditQuantityString = "1500";
			Assert.Equal("999.99", pay.EditQuantityString);
			// A lone point becomes "0.", and a trailing point is kept so typing can continue; "5."
			// still reads as 5.
			pay.EditQuantityString = ".";
			Assert.Equal("0.", pay.EditQuantityString);
			pay.EditQuantityString = "5.";
			Assert.Equal("5.", pay.EditQuantityString);
			Assert.Equal(5m, pay.EditQuantity);

			// An allowance widens the quantity to four decimals with a cap of 9999999.9999. The
			// rate takes the same cap, so 99999999 is cut down while 1500000 stays as typed.
			var allowance = new EditPayViewModel(null) { Name = "Tool Allowance", isAllowance = true };
			allowance.EditQuantityString = "1.234567";
			Assert.Equal("1.2345", allowance.EditQuantityString);
			allowance.EditQuantityString = "10000000";
			Assert.Equal("9999999.9999", allowance.EditQuantityString);
			allowance.EditRateString = "99999999";
			Assert.Equal("9999999.9999", allowance.EditRateString);
			allowance.EditRateString = "1500000";
			Assert.Equal("1500000", allowance.EditRateString);
		}

		[Fact]
		public void EditAmountCapsDaysPaidAndTrimsOtherFields()
		{
			// Days Paid is capped at 99.99 and truncated to two decimals: 123 becomes 99.99 and
			// 4.5678 becomes 4.56.
			var vm = new EditAmountViewModel(null) { Name = "Days Paid" };
			vm.EditAmountString = "123";
			Assert.Equal("99.99", vm.EditAmountString);
			Assert.Equal(99.99m, vm.EditAmount);
			vm.EditAmountString = "4.5678";
			Assert.Equal("4.56", vm.EditAmountString);
			vm.EditAmountString = "99.99";
			Assert.Equal("99.99", vm.EditAmountString);

			// Any other name keeps four decimals and no cap applies at 123, so 123.456789 becomes
			// 123.4567.
			vm.Name = "Bonus";
			vm.EditAmountString = "123.456789";
			Assert.Equal("123.4567", vm.EditAmountString);
			Assert.Equal(123.4567m, vm.EditAmount);
		}

		[Fact]
		public void FormattedDecimalsTruncateAndEmployeeCheckedToggles()
		{
			// GetFormattedDecimal truncates (HoursPerDay keeps 2 places) and leaves a whole number as it is; EditRateString turns "." into "0.".
			var pay = new EditPayViewModel(null) { Name = "Ordinary Hours", HoursPerDay = 7.999m, DaysPerWeek = 5 };
			Assert.Equal(7.99m, pay.HoursPerDay);
			Assert.Equal(5m, pay.DaysPerWeek);
			pay.EditRateString = ".";
			Assert.Equal("0.", pay.EditRateString);

			// EmployeeChecked toggles a packet id in ClearPayList.
			var summary = new PaymentSummaryViewModel(null);
			summary.EmployeeChecked(5001);
			// An id of -1 adds nothing.
			summary.EmployeeChecked(-1);
			Assert.Equal(new[] { 5001 }, summary.ClearPayList.PayPackets.Select(p => p.PayPacketId));
			// A second call with the same id removes it, leaving the list empty.
			summary.EmployeeChecked(5001);
			Assert.Empty(summary.ClearPayList.PayPackets);
		}

		[Fact]
		public void EmployeePayDetailsListBuildingAndGroupTotals()
		{
			using (var app = new AppSession())
			{
				OpenSummary(app);
				app.Device.Item("PaymentSummaryListView", 1);
				// Ben's list follows his screen order. Index 5 is Deductions and is a debit, One
				// Off Payments at 3 can't be edited, Allowances at 4 can, and Leave items at 1
				// carry a leave id.
				var list = DetailsViewModel(app).ListViewData;
				Assert.Equal(AmountType.Debit, list[5].AmountType);
				Assert.False(list[3].SubHeadings[0].IsEditable);
				Assert.True(list[4].SubHeadings[0].IsEditable);
				Assert.True(list[1].SubHeadings[0].LeaveId > 0);

				// An unpaid employee: Days Paid not entered, no leave, one-off payments or allowances.
				app.Device.Back();
				app.Device.Item("PaymentSummaryListView", 6);
				list = DetailsViewModel(app).ListViewData;
				Assert.Equal(new[] { "Normal Pay", "Add Leave Item", "Deductions", "Net Pay" }, list.Select(h => h.Title));
				// Days Paid is null rather than zero before it is entered.
				Assert.Null(list[0].SubHeadings[0].Amount);
			}
			using (var app = new AppSession())
			{
				// Bob's pay details have no Add Leave Item, no footer button and no edit icons on
				// children.
				OpenSummary(app, "bob");
				var screen = app.Device.Item("PaymentSummaryListView", 0);
				Assert.DoesNotContain("Add Leave Item", screen);
				Assert.DoesNotContain("footer", screen);
				Assert.DoesNotContain("EditIcon", app.Device.Group("expandableListView", 0));
			}

			// TotalAmount adds only credit lines with an amount, whether or not they are editable.
			// Days Paid is a Number and Other is null, so 100 + 50 = 150.
			var heading = new ExpandableListViewHeading("Normal Pay", AmountType.Credit, new System.Collections.Generic.List<ExpandableListViewSubHeading>
			{
				new ExpandableListViewSubHeading("Days Paid", 5, AmountType.Number, true),
				new ExpandableListViewSubHeading("Salary", 100, AmountType.Credit, true),
				new ExpandableListViewSubHeading("Back Pay", 50, AmountType.Credit, false),
				new ExpandableListViewSubHeading("Other", null, AmountType.Credit, true)
			});
			Assert.Equal(150m, heading.TotalAmount);
		}

		[Fact]
		public void ValueConvertersNegateAndFormatCurrency()
		{
			// The converter reads CurrentCulture, and that is shared state on the thread. It is
			// set to en-NZ for the "$1,234.50" format and put back in finally even if an assert
			// throws.
			var culture = CultureInfo.CurrentCulture;
			try
			{
				CultureInfo.CurrentCulture = new CultureInfo("en-NZ");
				IMvxValueConverter negate = new BooleanNegationConverter();
				Assert.False((bool)negate.Convert(true, typeof(bool), null, CultureInfo.CurrentCulture));
				IMvxValueConverter currency = new DecimalToCurrencyStringConverter();
				Assert.Equal("$1,234.50", currency.Convert(1234.5m, typeof(string), null, CultureInfo.CurrentCulture));
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}
		}
	}
}

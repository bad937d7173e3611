/*
 * Drives the leave screens end to end through AppSession's simulated device, and checks the leave
 * view model's rules directly. The UI tests share one path. OpenEmployee logs in, dismisses the
 * PIN offer, loads the payment summary link and opens an employee row. Dates, Pick and Dialog then
 * tap holders, choose picker values and answer validation dialogs, and each returns the screen
 * text the assertions search. The rule tests build a LeaveDetailsViewModel through NewItem and
 * watch balances, amounts and clamped entry strings change as properties are set.
 * GlobalFlags.UseLeaveInWeeks is static and shared, so tests that turn it on reset it in finally.
 */
using System;
using System.Collections.Generic;
using AndroidDevice;
using NetPayMobile.Core.Shared;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels.ModelConstants;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels.PayGroups.PaymentSummary;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.WebResponses;
using ObveLia.NetPayMobile.Core.BusinessLayer.Managers.Contracts;
using Xunit;

namespace NetPayMobile.Tests
{
	/// <summary>Leave jobs: add, edit and clear a leave item, balances, weeks mode.</summary>
	public class LeaveTests
	{
		/// <summary>
		/// Link the pay groups page fires to open the payment summary of pay group 1001 for one pay
		/// period; every UI test starts from this list.
		/// </summary>
		private const string Summary = "file:///android_asset/Web/PayGroups.html?launchPaymentSummary=1001&payPeriod=2026-12-13T00:00:00";

		/// <summary>Logs in, skips the PIN offer and opens the pay details of the summary's row.</summary>
		private static Device OpenEmployee(AppSession app, string user, int row)
		{
			app.LogIn(user);
			// Dismisses the set-up-PIN offer that follows login, so the pay groups page is in
			// front before the link is loaded.
			app.Device.Click("NegativeButton");
			app.Device.Url(Summary);
			// Tapping the row must land on the employee's pay details; the assert stops the test
			// at once if the row opens anything else.
			Assert.Contains("EmployeePayDetailsActivity", app.Device.Item("PaymentSummaryListView", row));
			return app.Device;
		}

		/// <summary>
		/// Sets a leave range by opening each date holder in turn and picking the from date, then
		/// the to date. Only the screen after the to date is returned, so callers see hours,
		/// balances and warnings recomputed for the whole range.
		/// </summary>
		private static string Dates(Device d, string from, string to)
		{
			d.Click("fromDateHolder");
			d.Pick(from);
			d.Click("toDateHolder");
			return d.Pick(to);
		}

		/// <summary>
		/// Opens a picker through its holder view and picks by value: list pickers take the item
		/// index as a string, date pickers a date.
		/// </summary>
		private static string Pick(Device d, string holder, string value)
		{
			d.Click(holder);
			return d.Pick(value);
		}

		/// <summary>
		/// Save with bad input must raise a dialog whose title holds the text; OK dismisses it so
		/// the test can correct the field and try again.
		/// </summary>
		private static string Dialog(Device d, string text)
		{
			Assert.Contains("[Title] TextView \"" + text + "\"", d.Menu("selectDone"));
			return d.Click("OkButton");
		}

		[Fact]
		public void AddFetchesRecomputesChecksAndSavesIntoTheOpenLeaveGroup()
		{
			using (var app = new AppSession())
			{
				var d = OpenEmployee(app, "alice", 0);
				// Group 2 of the pay details list is the add-leave entry: opening it fetches the
				// employee's balances, and Save stays disabled until a type is chosen.
				var s = d.Group("expandableListView", 2);
				Assert.Contains("LeaveDetailsActivity", s);
				Assert.Contains("[name] TextView \"Aroha Ngata\"", s);
				Assert.Contains("\"Annual Leave\"  [leaveBalanceValue] \"72.00 Hours\"", s);
				Assert.Contains("\"Sick Leave\"  [leaveBalanceValue] \"9.00 Days\"", s);
				Assert.Contains("[leaveTypes] TextView \"Select a Leave\"", s);
				Assert.Contains("[selectDone] \"Save\" disabled", s);

				// Type index 2 is sick leave, counted in days: a two-day range drops the 9.00-day
				// balance to 7.00.
				Pick(d, "typeHolder", "2");
				s = Dates(d, "2026-12-07", "2026-12-08");
				Assert.Contains("[daysValue] EditText \"2\"", s);
				Assert.Contains("\"Sick Leave\"  [leaveBalanceValue] \"7.00 Days\"", s);
				Assert.DoesNotContain("\"Save\" disabled", s);
				// Typing 0 days hands the two days back (9.00 again), and Save is refused with
				// Invalid Leave Days.
				Assert.Contains("\"9.00 Days\"", d.Type("daysValue", "0"));
				Dialog(d, "Invalid Leave Days");

				// Switching to type 0, annual leave in hours, restores the sick balance and
				// re-prices the same range: 16 hours from 72 leaves 56, and 16 × $30 = $480. The
				// days field is hidden for this type.
				s = Pick(d, "typeHolder", "0");
				Assert.Contains("\"Sick Leave\"  [leaveBalanceValue] \"9.00 Days\"", s);
				Assert.Contains("\"Annual Leave\"  [leaveBalanceValue] \"56.00 Hours\"", s);
				Assert.DoesNotContain("[daysContainer]", s);
				Assert.Contains("[amountValue] TextView \"$480.00\"", s);
				// Moving the from date earlier recomputes 48 hours and shows a warning that the
				// range leaves the pay period; the test goes on editing, so the warning does not
				// block.
				s = Pick(d, "fromDateHolder", "2026-12-01");
				Assert.Contains("[hoursValue] EditText \"48\"", s);
				Assert.Contains("[warningText] TextView \"The leave dates are outside the pay period (07 Dec 2026 to 13 Dec 2026).\"", s);
				// Hours typed by hand override the computed ones: 72 − 10 = 62 hours left and 10 ×
				// $30 = $300; a $20 rate then gives $200.
				s = d.Type("hoursValue", "10");
				Assert.Contains("\"Annual Leave\"  [leaveBalanceValue] \"62.00 Hours\"", s);
				Assert.Contains("[amountValue] TextView \"$300.00\"", s);
				Assert.Contains("[amountValue] TextView \"$200.00\"", d.Type("rateValue", "20"));

				// Each invalid entry is refused at Save with its own dialog and corrected before
				// the next, so only one rule fails at a time: empty hours, zero hours, then an
				// amount over the maximum from a 9999999 rate.
				d.Type("hoursValue", "");
				Dialog(d, "Empty Field");
				d.Type("hoursValue", "0");
				Dialog(d, "Invalid Hours");
				d.Type("hoursValue", "10");
				d.Type("rateValue", "9999999");
				Dialog(d, "Maximum Amount Exceeded");
				d.Type("rateValue", "20");

				// A valid Save returns to pay details with the leave group (group 1) expanded and
				// the new line appended as its child at index 2, priced at $200.
				s = d.Menu("selectDone");
				Assert.Contains("EmployeePayDetailsActivity", s);
				Assert.Contains("group 1 (expanded)", s);
				Assert.Contains("child 1/2: [EmployeePayDetailsChildView_TitleTextView] \"Annual Leave\"  [EmployeePayDetailsChildView_AmountTextView] \"$200.00\"", s);
			}
		}

		[Fact]
		public void AddOnAPacketWithoutDcDateGoesThroughEditDcDate()
		{
			using (var app = new AppSession())
			{
				// Ben Carter's packet has no DC date yet.
				var d = OpenEmployee(app, "alice", 1);
				// Save on a new leave item detours through EditDcDateActivity. Confirming a date
				// there completes the save and lands on pay details with the item as the group's
				// only child.
				d.Group("expandableListView", 2);
				Pick(d, "typeHolder", "4");
				Dates(d, "2026-12-10", "2026-12-10");
				Assert.Contains("EditDcDateActivity", d.Menu("selectDone"));
				d.Menu("save_dc_date_menu");
				d.Pick("2026-12-16");
				var s = d.Click("ConfirmEditDCDateButton");
				Assert.Contains("EmployeePayDetailsActivity", s);
				Assert.Contains("group 1 (expanded)", s);
				Assert.Contains("child 1/1: [EmployeePayDetailsChildView_TitleTextView] \"Lieu Taken\"", s);
			}
		}

		[Fact]
		public void EditCountsTheSavedLineOnceAndSaveReplacesIt()
		{
			using (var app = new AppSession())
			{
				var d = OpenEmployee(app, "alice", 0);
				// Group 1 lists saved leave; opening child 0 loads that line for editing, with
				// Clear Leave on the button and a hit recorded for the edit page.
				d.Group("expandableListView", 1);
				var s = d.Child("expandableListView", 1, 0);
				Assert.Contains("\"Annual Leave\"  [leaveBalanceValue] \"72.00 Hours\"", s);
				Assert.Contains("[fromLeaveDetail] TextView \"07 Dec 2026\"", s);
				Assert.Contains("[hoursValue] EditText \"8\"", s);
				Assert.Contains("[rateValue] EditText \"30\"", s);
				Assert.Contains("[saveButton] Button \"Clear Leave\"", s);
				Assert.Contains("hit: UA-00000000-0 Edit Leave Item", s);
				// The saved 8 hours are already inside the 72-hour balance, so the editor adds
				// them back once, to a baseline of 80. Typing 4 leaves 80 − 4 = 76, not 72 − 4,
				// and prices 4 × $30 = $120.
				s = d.Type("hoursValue", "4");
				Assert.Contains("\"Annual Leave\"  [leaveBalanceValue] \"76.00 Hours\"", s);
				Assert.Contains("[amountValue] TextView \"$120.00\"", s);

				// Save replaces child 0 in place instead of appending, so no child at index 2
				// appears. Reopening shows the stored 4 hours with the same 76-hour balance, so
				// the line is not counted twice.
				s = d.Menu("selectDone");
				Assert.Contains("child 1/0: [EmployeePayDetailsChildView_TitleTextView] \"Annual Leave\"  [EmployeePayDetailsChildView_AmountTextView] \"$120.00\"", s);
				Assert.DoesNotContain("child 1/2", s);
				s = d.Child("expandableListView", 1, 0);
				Assert.Contains("\"Annual Leave\"  [leaveBalanceValue] \"76.00 Hours\"", s);
				Assert.Contains("[hoursValue] EditText \"4\"", s);
			}
		}

		[Fact]
		public void EditRoleRulesHold()
		{
			using (var app = new AppSession())
			{
				// A line from a leave request: only the rate changes.
				var d = OpenEmployee(app, "alice", 1);
				// Hours are read-only and the date and type holders open no picker; only the rate
				// can change, and 15 hours × $40 = $600. Saving this row still passes through the
				// DC date screen.
				d.Group("expandableListView", 1);
				var s = d.Child("expandableListView", 1, 0);
				Assert.Contains("[hoursValue] EditText \"15\" read-only", s);
				Assert.DoesNotContain("date picker", d.Click("fromDateHolder"));
				Assert.DoesNotContain("list picker", d.Click("typeHolder"));
				Assert.Contains("[amountValue] TextView \"$600.00\"", d.Type("rateValue", "40"));
				Assert.Contains("EditDcDateActivity", d.Menu("selectDone"));
				d.Menu("save_dc_date_menu");
				d.Pick("2026-12-16");
				Assert.Contains("\"Annual Leave\"  [EmployeePayDetailsChildView_AmountTextView] \"$600.00\"", d.Click("ConfirmEditDCDateButton"));

				// Split leave: all read-only, no Save.
				d.Back();
				// The saved line of row 2 is split leave: rate and days are read-only and Save
				// stays disabled.
				d.Item("PaymentSummaryListView", 2);
				d.Group("expandableListView", 1);
				s = d.Child("expandableListView", 1, 0);
				Assert.Contains("[rateValue] EditText \"28.8462\" read-only", s);
				Assert.Contains("[daysValue] EditText \"2\" read-only", s);
				Assert.Contains("[selectDone] \"Save\" disabled", s);

				// A new cash-up keeps its dates; a clearance payment is read-only.
				d.Back();
				d.Group("expandableListView", 2);
				// Dates are set before type 1, the cash-up, is chosen; choosing it replaces them
				// with the pay period's end and locks the date picker. Type 7, a clearance
				// payment, forces zero hours and fixes the rate.
				Dates(d, "2026-12-07", "2026-12-07");
				s = Pick(d, "typeHolder", "1");
				Assert.Contains("[fromLeaveDetail] TextView \"13 Dec 2026\"", s);
				Assert.DoesNotContain("date picker", d.Click("fromDateHolder"));
				s = Pick(d, "typeHolder", "7");
				Assert.Contains("[hoursValue] EditText \"0\" read-only", s);
				Assert.Contains("[rateValue] EditText \"28.8462\" read-only", s);
			}
		}

		[Fact]
		public void ClearAsksAndRemovesTheLine()
		{
			using (var app = new AppSession())
			{
				var d = OpenEmployee(app, "alice", 0);
				d.Group("expandableListView", 1);
				d.Child("expandableListView", 1, 1);
				// Clear Leave asks for confirmation naming the leave type. Accepting removes the
				// sick leave line, and the group total drops to the remaining annual line, 8 × $30
				// = $240.
				var s = d.Click("saveButton");
				Assert.Contains("[Title] TextView \"Delete Sick Leave\"", s);
				Assert.Contains("[Message] TextView \"Are you sure you want to clear this leave?\"", s);
				s = d.Click("PositiveButton");
				Assert.Contains("EmployeePayDetailsActivity", s);
				Assert.Contains("\"Leave\" tag \"expanded\"  [EmployeePayDetailsParentView_TotalAmountTextView] \"$240.00\"", s);
				Assert.DoesNotContain("\"Sick Leave\"", s);
			}
		}

		[Fact]
		public void RefusedDatesRollBackToTheLastGoodAnswer()
		{
			using (var app = new AppSession())
			{
				var d = OpenEmployee(app, "alice", 0);
				d.Group("expandableListView", 2);
				Pick(d, "typeHolder", "0");
				Dates(d, "2026-12-07", "2026-12-08");
				// A to date before the from date is refused with a message. After OK, every
				// dependent value returns to the last accepted range: the earlier to date, 16
				// hours, $480 and a 56-hour balance.
				var s = Pick(d, "toDateHolder", "2026-11-30");
				Assert.Contains("[Message] TextView \"The to date must be on or after the from date.\"", s);
				s = d.Click("OkButton");
				Assert.Contains("[toLeaveDetail] TextView \"08 Dec 2026\"", s);
				Assert.Contains("[hoursValue] EditText \"16\"", s);
				Assert.Contains("[amountValue] TextView \"$480.00\"", s);
				Assert.Contains("\"Annual Leave\"  [leaveBalanceValue] \"56.00 Hours\"", s);
			}
		}

		[Fact]
		public void WeeksModeShowsWeeksAndPricesAnnualLeaveByTheWeek()
		{
			using (var app = new AppSession())
			{
				// This user works in weeks: balances show hours with weeks in brackets (72 / 40 =
				// 1.80), and the weeks field is computed and read-only. Annual leave is priced by
				// the week, so 0.20 × $1200 = $240.
				var d = OpenEmployee(app, "carol", 0);
				d.Group("expandableListView", 1);
				var s = d.Child("expandableListView", 1, 0);
				Assert.Contains("\"Annual Leave\"  [leaveBalanceValue] \"72.00 Hours (1.80 Weeks)\"", s);
				Assert.Contains("[weeksValue] EditText \"0.20\" read-only", s);
				Assert.Contains("[rateValue] EditText \"1200\"", s);
				Assert.Contains("[amountValue] TextView \"$240.00\"", s);

				d.Back();
				d.Group("expandableListView", 2);
				Pick(d, "typeHolder", "0");
				// Five working days make one week: $1200, and 72 − 40 = 32 hours (0.80 weeks).
				// Typing 20 hours gives 0.50 weeks, $600 and 52 hours (1.30 weeks).
				s = Dates(d, "2026-12-07", "2026-12-11");
				Assert.Contains("[weeksValue] EditText \"1.00\" read-only", s);
				Assert.Contains("[amountValue] TextView \"$1,200.00\"", s);
				Assert.Contains("\"Annual Leave\"  [leaveBalanceValue] \"32.00 Hours (0.80 Weeks)\"", s);
				s = d.Type("hoursValue", "20");
				Assert.Contains("[weeksValue] EditText \"0.50\" read-only", s);
				Assert.Contains("[amountValue] TextView \"$600.00\"", s);
				Assert.Contains("\"Annual Leave\"  [leaveBalanceValue] \"52.00 Hours (1.30 Weeks)\"", s);
				Assert.Contains("child 1/2: [EmployeePayDetailsChildView_TitleTextView] \"Annual Leave\"  [EmployeePayDetailsChildView_AmountTextView] \"$600.00\"", d.Menu("selectDone"));

				// Chloe Davis is paid by days: the hours are hidden, and the days typed price the line.
				d.Back();
				d.Item("PaymentSummaryListView", 2);
				d.Group("expandableListView", 2);
				Pick(d, "typeHolder", "0");
				Dates(d, "2026-12-07", "2026-12-08");
				// The typed day prices the line, and Save stores that amount as the group's child
				// at index 1.
				Assert.Contains("[amountValue] TextView \"$230.77\"", d.Type("daysValue", "1"));
				Assert.Contains("child 1/1: [EmployeePayDetailsChildView_TitleTextView] \"Annual Leave\"  [EmployeePayDetailsChildView_AmountTextView] \"$230.77\"", d.Menu("selectDone"));
			}
		}

		// ---- rules ----

		private static LeaveSummary Sum(string name, string unit, decimal balance, decimal? weeks = null) =>
			new LeaveSummary
			{
				Name = name, Unit = unit, Balance = balance, TempBalance = balance,
				Balances = new List<decimal?> { unit == "Hours" ? balance : null, unit == "Days" ? balance : null, weeks },
				TempBalances = new List<decimal?> { unit == "Hours" ? balance : null, unit == "Days" ? balance : null, weeks }
			};

		/// <summary>
		/// Builds a model with a 40-hour, 5-day week and three balances: annual 40 hours (1 week),
		/// sick 5 days, lieu 8 hours. Sum gives Balance and TempBalance the same figure and puts it
		/// in slot 0 for hours or slot 1 for days, with weeks in slot 2. TempBalance is the
		/// baseline that Balance is recomputed from. The default id marks a new item; another id
		/// plus a manager lets GetLeaveItem fetch a saved line.
		/// </summary>
		private static LeaveDetailsViewModel NewItem(IPaymentSummaryManager manager = null, int leaveId = PayPacketConstants.NewLeaveItemId)
		{
			return new LeaveDetailsViewModel(manager)
			{
				SelectedLeaveId = leaveId, HoursPerWeek = 40, DaysPerWeek = 5,
				LeaveBalances = new Dictionary<string, LeaveSummary>
				{
					{ "Annual Leave", Sum("Annual Leave", "Hours", 40, 1) },
					{ "Sick Leave", Sum("Sick Leave", "Days", 5) },
					{ "Lieu", Sum("Lieu", "Hours", 8) }
				}
			};
		}

		[Fact]
		public void BalanceFollowsTakenAndEarnedLeaveInHoursDaysAndWeeks()
		{
			try
			{
				GlobalFlags.UseLeaveInWeeks = false;
				var vm = NewItem();
				// Taking leave subtracts from its own balance: 40 − 7.5 = 32.5. Changing type
				// first returns the old balance to its baseline, so annual reads 40 again, and two
				// sick days leave 5 − 2 = 3.
				vm.SelectedLeaveTypeName = "Annual Leave";
				vm.HoursStr = "7.5";
				Assert.Equal(32.5m, vm.LeaveBalances["Annual Leave"].Balance);
				vm.SelectedLeaveTypeName = "Sick Leave";
				Assert.Equal(40m, vm.LeaveBalances["Annual Leave"].Balance);
				vm.DaysStr = "2";
				Assert.Equal(3m, vm.LeaveBalances["Sick Leave"].Balance);
				// Lieu Earned adds to lieu, 8 + 4 = 12, while Annual Leave Cash Up draws on annual
				// leave. Switching to it resets lieu to 8, and 8 hours cashed up leave 40 − 8 =
				// 32.
				vm.SelectedLeaveTypeName = "Lieu Earned";
				vm.HoursStr = "4";
				Assert.Equal(12m, vm.LeaveBalances["Lieu"].Balance);
				vm.SelectedLeaveTypeName = "Annual Leave Cash Up";
				Assert.Equal(8m, vm.LeaveBalances["Lieu"].Balance);
				vm.HoursStr = "8";
				Assert.Equal(32m, vm.LeaveBalances["Annual Leave"].Balance);

				// In weeks mode, hours convert at 40 a week, so 20 hours are 0.50 weeks, priced
				// 0.5 × $1000 = $500. The hours slot and the weeks slot both move (40 − 20 = 20, 1
				// − 0.5 = 0.5); the days slot stays null.
				GlobalFlags.UseLeaveInWeeks = true;
				vm = NewItem();
				vm.SelectedLeaveTypeName = "Annual Leave";
				vm.RateStr = "1000";
				vm.HoursStr = "20";
				Assert.Equal("0.50", vm.WeeksStr);
				Assert.Equal("$500.00", vm.Amount);
				Assert.Equal(new decimal?[] { 20m, null, 0.5m }, vm.LeaveBalances["Annual Leave"].Balances);
				// Lieu Earned is still priced per hour at the same rate, 4 × $1000 = $4,000, and
				// only its hours slot grows; switching away puts lieu back to 8.
				vm.SelectedLeaveTypeName = "Lieu Earned";
				vm.HoursStr = "4";
				Assert.Equal(12m, vm.LeaveBalances["Lieu"].Balances[0]);
				Assert.Equal("$4,000.00", vm.Amount);
				vm.SelectedLeaveTypeName = "Sick Leave";
				Assert.Equal(new decimal?[] { 8m, null, null }, vm.LeaveBalances["Lieu"].Balances);
			}
			finally
			{
				GlobalFlags.UseLeaveInWeeks = false;
			}
		}

		[Fact]
		public void OpeningASavedLineMovesItBackIntoTheBaselineOnce()
		{
			// Opens a saved line with id 9. The fake manager answers only RetrieveLeaveItem, with
			// the given hours and days and the days divided by 5 as weeks, and the assert requires
			// exactly one fetch of id 9.
			LeaveDetailsViewModel Open(string type, decimal hours, decimal days)
			{
				var reply = new LeaveDetailsResponse
				{
					LeaveId = 9, FromDate = new DateTime(2026, 12, 7), ToDate = new DateTime(2026, 12, 8), Hours = hours, Days = days,
					Duration = new List<decimal?> { hours, days, days / 5 }, Rate = 30, HoursPerWeek = 40, DaysPerWeek = 5
				};
				var fake = Fake.Of<IPaymentSummaryManager>(name => name == "RetrieveLeaveItem" ? reply : null);
				var vm = NewItem(fake, 9);
				vm.LeaveTypes = new Dictionary<string, LeaveType> { { type, new LeaveType { Name = type, LeaveCode = "X" } } };
				vm.SelectedLeaveTypeName = type;
				vm.GetLeaveItem();
				Assert.Equal(new[] { "RetrieveLeaveItem(9)" }, Fake.CallsOf(fake));
				return vm;
			}

			try
			{
				GlobalFlags.UseLeaveInWeeks = false;
				// Each case is: type, balance key, saved hours, saved days, starting balance,
				// expected baseline, typed value, balance after. The baseline undoes the saved
				// line: taken leave is added back (40 + 8 = 48, 5 + 2 = 7) and earned lieu is
				// removed (8 − 4 = 4). Typing then gives baseline − typed (48 − 4 = 44, 7 − 1 =
				// 6), or baseline + typed for earned lieu (4 + 6 = 10).
				var cases = new[]
				{
					("Annual Leave", "Annual Leave", 8m, 1m, 40m, 48m, "4", 44m),
					("Lieu Earned", "Lieu", 4m, 0.5m, 8m, 4m, "6", 10m),
					("Sick Leave", "Sick Leave", 16m, 2m, 5m, 7m, "1", 6m)
				};
				foreach (var (type, key, hours, days, start, baseline, typed, after) in cases)
				{
					var vm = Open(type, hours, days);
					var b = vm.LeaveBalances[key];
					Assert.Equal(baseline, b.TempBalance);
					Assert.Equal(start, b.Balance);
					// Sick leave is counted in days and the others in hours, so the typed value
					// goes to the matching field.
					if (key == "Sick Leave")
						vm.DaysStr = typed;
					else
						vm.HoursStr = typed;
					Assert.Equal(after, b.Balance);
				}

				GlobalFlags.UseLeaveInWeeks = true;
				// In weeks mode the same undo runs on every slot: the baseline is 48 hours and 1 +
				// 8/40 = 1.2 weeks. Typing 20 hours leaves 28 hours and 28/40 = 0.7 weeks.
				var weeks = Open("Annual Leave", 8m, 1m);
				var annual = weeks.LeaveBalances["Annual Leave"];
				Assert.Equal(new decimal?[] { 48m, null, 1.2m }, annual.TempBalances);
				Assert.Equal(new decimal?[] { 40m, null, 1.0m }, annual.Balances);
				weeks.HoursStr = "20";
				Assert.Equal(new decimal?[] { 28m, null, 0.7m }, annual.Balances);
			}
			finally
			{
				GlobalFlags.UseLeaveInWeeks = false;
			}
		}

		[Fact]
		public void EnteredValuesAreClampedAndTruncated()
		{
			// Parental Leave has no balance in NewItem, so only the entry rules act here.
			GlobalFlags.UseLeaveInWeeks = false;
			var vm = NewItem(null, 5);
			vm.SelectedLeaveTypeName = "Parental Leave";
			// Hours clamp to 0..999.99 and keep at most four decimals, cut rather than rounded. A
			// trailing point and an empty string stay as typed so editing can go on, and an empty
			// field reads as 0 hours.
			foreach (var (typed, shown) in new[] { ("1200", "999.99"), ("-3", "0"), ("7.123456", "7.1234"), ("5.", "5."), ("", "") })
			{
				vm.HoursStr = typed;
				Assert.Equal(shown, vm.HoursStr);
			}
			Assert.Equal(0m, vm.Hours);
			// Rate clamps to 0..9999999.99, also cut to four decimals.
			foreach (var (typed, shown) in new[] { ("12345678", "9999999.99"), ("-1", "0"), ("12.345678", "12.3456") })
			{
				vm.RateStr = typed;
				Assert.Equal(shown, vm.RateStr);
			}
			// Days and weeks share one rule: 0..99.99, with two decimals cut rather than rounded,
			// so 1.239 becomes 1.23 and the parsed Weeks is 1.23.
			foreach (var (typed, shown) in new[] { ("150", "99.99"), ("-2", "0"), ("1.239", "1.23") })
			{
				vm.DaysStr = typed;
				Assert.Equal(shown, vm.DaysStr);
				vm.WeeksStr = typed;
				Assert.Equal(shown, vm.WeeksStr);
			}
			Assert.Equal(1.23m, vm.Weeks);
		}

		[Fact]
		public void ExtentionsAndLeavePeriodHelperReadSlotsAndConvert()
		{
			// Slot lists read hours, days, weeks. The unit is that of the first filled slot, or
			// empty when none is filled. GetBalance returns the hours or days figure, but null for
			// a weeks-only list. GetWeeksBalance reads slot 2.
			var hours = new List<decimal?> { 8m, 2m, 0.2m };
			var days = new List<decimal?> { null, 2m, 0.4m };
			var weeks = new List<decimal?> { null, null, 1m };
			var none = new List<decimal?> { null, null, null };
			Assert.Equal(new[] { "Hours", "Days", "Weeks", "" }, new[] { hours.GetUnit(), days.GetUnit(), weeks.GetUnit(), none.GetUnit() });
			Assert.Equal(new int?[] { 0, 1, 2, null }, new[] { hours.GetUnitId(), days.GetUnitId(), weeks.GetUnitId(), none.GetUnitId() });
			Assert.Equal(new decimal?[] { 8m, 2m, null }, new[] { hours.GetBalance(), days.GetBalance(), weeks.GetBalance() });
			Assert.Equal(0.4m, days.GetWeeksBalance());

			// HoursToWeeks divides by hours per week (75 / 37.5 = 2), and DaysToWeeks by days per
			// week (7 / 5 = 1.4); a null or zero on either side yields 0 rather than an error.
			Assert.Equal(2m, LeavePeriodHelper.HoursToWeeks(75, 37.5m));
			Assert.Equal(1.4m, LeavePeriodHelper.DaysToWeeks(7, 5));
			Assert.Equal(0m, LeavePeriodHelper.HoursToWeeks(null, 40));
			Assert.Equal(0m, LeavePeriodHelper.HoursToWeeks(40, 0));
			Assert.Equal(0m, LeavePeriodHelper.DaysToWeeks(5, null));
			Assert.Equal(0m, LeavePeriodHelper.DaysToWeeks(0, 5));
		}
	}
}

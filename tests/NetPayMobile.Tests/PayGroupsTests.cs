/*
 * Runs the pay groups flows through the simulated device and checks two view models against fake
 * managers. UI tests log in through ToPayGroups, then load page links that Launch builds the way
 * the page writes them, so the native side gets the same encoded period. State lasts for one
 * AppSession, so later steps in a test see the runs, dates and packets that earlier steps saved.
 * The view model tests record manager calls through Fake and run commands through Submit, which
 * detaches the synchronization context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using Cirrious.CrossCore;
using NetPayMobile.Core.BusinessLayer.Entities.ViewModels.PayGroups.DcDate;
using NetPayMobile.Core.BusinessLayer.Entities.WebResponses;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels.PayGroups;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.WebRequests;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.WebResponses;
using ObveLia.NetPayMobile.Core.BusinessLayer.Managers.Contracts;
using Xunit;

namespace NetPayMobile.Tests
{
	/// <summary>Pay groups jobs: the pay groups page, process and authorise, generate pays.</summary>
	public class PayGroupsTests
	{
		private const string Page = "file:///android_asset/Web/PayGroups.html";

		/// <summary>Logs in and answers the set-up-PIN offer with "Maybe later": the pay groups page.</summary>
		private static string ToPayGroups(AppSession app, string user)
		{
			app.LogIn(user);
			return app.Device.Click("NegativeButton");
		}

		// Runs a command outside xunit's context, which would wait for the async void work left waiting on a fake manager.
		private static void Submit(ICommand command)
		{
			// The current context is restored afterwards so the rest of the test runs as before;
			// with no context, any continuation of the started work runs on pool threads instead
			// of posting back.
			var context = SynchronizationContext.Current;
			SynchronizationContext.SetSynchronizationContext(null);
			command.Execute(null);
			SynchronizationContext.SetSynchronizationContext(context);
		}

		// The page's own links, as it writes them (the period URL-encoded).
		private static string Launch(string action, int group, string period) => Page + "?" + action + "=" + group + "&payPeriod=" + Uri.EscapeDataString(period);

		[Fact]
		public void PayGroupsPageFetchesGroupsAndPaymentsAndTheDrawerWorks()
		{
			using (var app = new AppSession())
			{
				var d = app.Device;
				var screen = ToPayGroups(app, "alice");
				Assert.Contains("== PayGroupsActivity \"Pay Groups\" ==", screen);
				Assert.Contains("page " + Page + "?source=SmartPayroll", screen);

				// getPayGroups answers by script: the groups' JSON goes back to the page, followed
				// by a loadRoles call.
				screen = d.Url(Page + "?getPayGroups");
				Assert.Contains("script NativeBridge.getPayGroupsReturned({\"PayGroups\":[{\"PayGroupId\":\"1001\",\"Name\":\"Weekly Wages\"", screen);
				Assert.Contains("\"Name\":\"Fortnightly Staff\"", screen);
				Assert.Contains("script NativeBridge.loadRoles('W');", screen);

				screen = d.Url(Page + "?getPayments=1001");
				// Exactly one line carries the payments reply. Splitting it on the NoOfPays key
				// and taking pieces minus one counts five payment periods for group 1001.
				var payments = screen.Split('\n').Single(l => l.Contains("script NativeBridge.getPaymentsReturned("));
				Assert.Contains("({\"Payments\":[{\"PayPeriodEndDate\":\"2026-12-06T00:00:00\"", payments);
				Assert.Equal(5, payments.Split("\"NoOfPays\"").Length - 1);

				// The home menu toggles the drawer: the first press shows Settings and the second
				// hides it. Back with the drawer open closes it and stays on the page, and the
				// close button hides it too. Settings, then back twice, walks out to login.
				Assert.DoesNotContain("button_open_settings", screen);
				Assert.Contains("[button_open_settings] TextView \"Settings\"", d.Menu("home"));
				Assert.DoesNotContain("button_open_settings", d.Menu("home"));
				d.Menu("home");
				screen = d.Back();
				Assert.Contains("PayGroupsActivity", screen);
				Assert.DoesNotContain("button_open_settings", screen);
				d.Menu("home");
				Assert.DoesNotContain("button_open_settings", d.Click("button_close_drawer"));
				d.Menu("home");
				Assert.Contains("== SettingsActivity", d.Click("button_open_settings"));
				Assert.Contains("PayGroupsActivity", d.Back());
				Assert.Contains("== LoginActivity", d.Back());
			}
		}

		[Fact]
		public void ProcessAndAuthoriseShowsThePayRunSendsTheChoicesAndHandlesEachGroup()
		{
			using (var app = new AppSession())
			{
				var d = app.Device;
				ToPayGroups(app, "alice");
				// Group 1001 has three normal pays and one manual pay, so the screen opens on
				// Manual pays only, with the pay count dimmed and the normal status icon blank;
				// the DC date shown is the suggested next one.
				var screen = d.Url(Launch("launchProcessAndAuthorise", 1001, "2026-12-13T00:00:00"));
				Assert.Contains("== ProcessAndAuthoriseActivity \"Process and Authorise\" ==", screen);
				Assert.Contains("[textview_normal_pays] TextView \"3\"", screen);
				Assert.Contains("[textview_normal_dc_amount] TextView \"2768.21\"", screen);
				Assert.Contains("[textview_manual_pay] TextView \"1\"", screen);
				Assert.Contains("[textview_manual_pays_non_dc] TextView \"1\"", screen);
				Assert.Contains("[textview_manual_dc_amount] TextView \"396.00\"", screen);
				Assert.Contains("[textview_dc_date] TextView \"Wed, 16 Dec 2026\"", screen);
				Assert.Contains("[label_pay_type] TextView \"Manual pays only\"", screen);
				Assert.Contains("[number_of_pays_container] LinearLayout alpha 0.4", screen);
				Assert.Contains("[imageview_normal_pay] ImageView\n", screen.Replace("\r", ""));

				// Index 0 is All pays, which undims the count; index 1 switches back to manual.
				d.Click("pay_type_selection_container");
				screen = d.Pick("0");
				Assert.Contains("[label_pay_type] TextView \"All pays\"", screen);
				Assert.Contains("[number_of_pays_container] LinearLayout\n", screen.Replace("\r", ""));
				d.Click("pay_type_selection_container");
				Assert.Contains("[label_pay_type] TextView \"Manual pays only\"", d.Pick("1"));
				// The DC date picker opens on the suggested date, and the picked date is the one
				// the run is sent with.
				Assert.Contains("date picker \"Select Direct Credit Date\" 2026-12-16", d.Menu("edit_dc_date_button"));
				Assert.Contains("[textview_dc_date] TextView \"Thu, 17 Dec 2026\"", d.Pick("2026-12-17"));
				Assert.Contains("[Message] TextView \"Pay run processed and authorised.\"", d.Click("button_go"));
				Assert.Contains("PayGroupsActivity", d.Click("OkButton"));

				// The manual run went with the chosen date; the normal pays go next, with all pays.
				screen = d.Url(Launch("launchProcessAndAuthorise", 1001, "2026-12-13T00:00:00"));
				// With the manual run at status 2, the same link now defaults to All pays; its go
				// sets the normal run to 2 as well, which the pay groups JSON then reports.
				Assert.Contains("[label_pay_type] TextView \"All pays\"", screen);
				Assert.Contains("[imageview_manual_pay] ImageView drawable/manualpaystatus2", screen);
				Assert.Contains("[Message] TextView \"Pay run processed and authorised.\"", d.Click("button_go"));
				d.Click("OkButton");
				Assert.Matches("\"PayGroupId\":\"1001\"[^}]*\"NormalPayRunStatus\":2,\"ManualPayRunStatus\":2", d.Url(Page + "?getPayGroups"));

				// Both runs are authorised now and keep the chosen date.
				screen = d.Url(Launch("launchProcessAndAuthorise", 1001, "2026-12-13T00:00:00"));
				// With both runs authorised, the chosen date is kept and can no longer be edited.
				Assert.Contains("[textview_dc_date] TextView \"Thu, 17 Dec 2026\"", screen);
				Assert.Contains("[imageview_normal_pay] ImageView drawable/normalpaystatus2", screen);
				Assert.Contains("[imageview_manual_pay] ImageView drawable/manualpaystatus2", screen);
				Assert.Contains("[edit_dc_date_button] \"Edit DC Date\" disabled", screen);
				d.Back();

				// A group with no pays in its period answers with a message instead of the screen.
				// Group 1002 has only normal pays, at status 1, so the manual section is absent
				// and go reports it is awaiting authorisation.
				Assert.Contains("[Message] TextView \"There are no pays to process this pay period.\"", d.Url(Launch("launchProcessAndAuthorise", 1003, "2026-12-20T00:00:00")));
				d.Click("OkButton");
				screen = d.Url(Launch("launchProcessAndAuthorise", 1002, "2026-11-30T00:00:00"));
				Assert.Contains("[imageview_normal_pay] ImageView drawable/normalpaystatus1", screen);
				Assert.DoesNotContain("manual_pay_container", screen);
				Assert.Contains("[Message] TextView \"The Pay Group has been processed, awaiting authorisation.\"", d.Click("button_go"));
				Assert.Contains("PayGroupsActivity", d.Click("PositiveButton"));
			}
		}

		[Fact]
		public void GeneratePaysCreatesAPacketForEachEmployeeWithTheChosenDate()
		{
			using (var app = new AppSession())
			{
				var d = app.Device;
				ToPayGroups(app, "alice");
				// launchSetup on a group without packets opens the DC date confirm screen with no
				// date chosen; confirming a picked date creates the packets.
				var screen = d.Url(Launch("launchSetup", 1003, "2026-12-20T00:00:00"));
				Assert.Contains("== EditDcDateActivity \"Confirm Direct Credit Date\" ==", screen);
				Assert.Contains("[edit_dc_date_textview] TextView \"Please select date\"", screen);
				d.Menu("save_dc_date_menu");
				Assert.Contains("[edit_dc_date_textview] TextView \"Tue, 22 Dec 2026\"", d.Pick("2026-12-22"));
				Assert.Contains("[Message] TextView \"Pay packets have been created.\"", d.Click("ConfirmEditDCDateButton"));
				Assert.Contains("PayGroupsActivity", d.Click("OkButton"));

				Assert.Contains("[textview_normal_pays] TextView \"3\"", d.Url(Launch("launchProcessAndAuthorise", 1003, "2026-12-20T00:00:00")));
				d.Back();
				screen = d.Url(Launch("launchPaymentSummary", 1003, "2026-12-20T00:00:00"));
				Assert.Contains("ListView 3 rows", screen);
				Assert.DoesNotContain("[employeeAmmount] \"0.00\"", screen);
				// Each new packet is read through the registered manager and must carry the picked
				// date as its temporary DC date.
				var details = Mvx.Resolve<IPaymentSummaryManager>();
				foreach (var packet in new[] { "5104", "5105", "5106" })
				{
					Assert.Equal(new DateTime(2026, 12, 22), details.RetrieveEmployeePayDetails(packet).Result.Data.TempDcDate);
				}

				d.Back();
				// After the groups are refreshed, a second setup for the same period reports that
				// every employee already has a packet.
				d.Url(Page + "?getPayGroups");
				Assert.Contains("[Message] TextView \"All employees already have pay packets for this pay period.\"", d.Url(Launch("launchSetup", 1003, "2026-12-20T00:00:00")));
				Assert.Contains("PayGroupsActivity", d.Click("OkButton"));
			}
		}

		[Fact]
		public void ProcessAndAuthoriseFlagsAndDcDateFollowThePayRun()
		{
			// The fake manager records each call as a string, which the last assert compares.
			var manager = Fake.Of<IPayGroupsManager>();
			var vm = new ProcessAndAuthoriseViewModel(manager);
			const string blank = "0001-01-01T00:00:00";
			// Every run has three normal pays. blank is DateTime.MinValue in sortable form, and
			// the third case shows the model treats it as no date.
			PayGroupsResponse Run(int normal, int manual, int manualDc, int manualNonDc, string dc, string next) => new PayGroupsResponse
			{
				PayGroupId = "1001", PayPeriodEndDate = "2026-12-13T00:00:00", NormalPayRunStatus = normal, ManualPayRunStatus = manual,
				NoOfNormalPays = 3, NoOfManualPaysDc = manualDc, NoOfManualPaysNonDc = manualNonDc, DcDate = dc, NextDcDateTime = next
			};
			// Lists, in order, whether the DC date is editable, the pay type selectable, the run
			// manual and the manual section hidden.
			string Flags() => string.Join(",", vm.IsDcDateEditable, vm.IsPayTypeSelectable, vm.IsManualPay, vm.IsManualPayHidden);

			// With neither run started and a DC manual pay, everything is editable and the
			// suggested date shows, but a set DcDate wins over the suggestion. With no manual
			// pays, the type choice and manual section go; with no date at all, SelectedDcDate is
			// null and a prompt shows.
			vm.PayRun = Run(0, 0, 1, 0, blank, "2026-12-16T00:00:00");
			Assert.Equal("True,True,True,False", Flags());
			Assert.Equal("Wed, 16 Dec 2026", vm.SelectedDcDateDisplay);
			vm.PayRun = Run(0, 0, 0, 2, "2026-12-17T00:00:00", "2026-12-16T00:00:00");
			Assert.Equal("True,True,True,False", Flags());
			Assert.Equal("Thu, 17 Dec 2026", vm.SelectedDcDateDisplay);
			vm.PayRun = Run(0, 0, 0, 0, blank, blank);
			Assert.Equal("True,False,False,True", Flags());
			Assert.Null(vm.SelectedDcDate);
			Assert.Equal("Please select date", vm.SelectedDcDateDisplay);
			// Once the normal run has any status, or the manual run is authorised, nothing can be
			// edited; the manual section hides only when there are no manual pays.
			vm.PayRun = Run(1, 0, 0, 0, blank, "2026-12-15T00:00:00");
			Assert.Equal("False,False,False,True", Flags());
			vm.PayRun = Run(0, 2, 1, 1, blank, "2026-12-15T00:00:00");
			Assert.Equal("False,False,False,False", Flags());
			vm.PayRun = Run(2, 0, 1, 0, blank, "2026-12-15T00:00:00");
			Assert.Equal("False,False,False,False", Flags());

			// Go sends the chosen date in the sortable form, or an empty one, and the pay type.
			vm.PayRun = Run(0, 0, 1, 0, blank, "2026-12-16T00:00:00");
			Submit(vm.SubmitCommand);
			vm.PayRun = Run(0, 0, 0, 0, blank, blank);
			Submit(vm.SubmitCommand);
			Assert.Equal(new[]
			{
				"ProcessAndAuthorisePayrun(1001,2026-12-13T00:00:00,2026-12-16T00:00:00,True)",
				"ProcessAndAuthorisePayrun(1001,2026-12-13T00:00:00,,False)"
			}, Fake.CallsOf(manager));
		}

		[Fact]
		public void EditDcDateSavesAndReturnsByOrigin()
		{
			var summary = Fake.Of<IPaymentSummaryManager>();
			var navigations = new List<string>();
			// Builds the model with the given origin and date, and logs each navigation request as
			// its name plus the argument, if any.
			EditDcDateViewModel Vm(string origin, DateTime? date)
			{
				var vm = new EditDcDateViewModel(null, summary) { IntentCameFrom = origin, SelectedDcDate = date };
				vm.OnNavigationRequest += (name, argument) => navigations.Add(name + (argument == null ? "" : " " + argument));
				return vm;
			}

			// Only the five known origins navigate back; Other and null request nothing, so seven
			// calls leave five entries. The pay group origin goes to Landing, the employee and
			// edit origins to EmployeePayDetails, and the leave origin to LeaveDeatils with True.
			foreach (var origin in new[] { "PayGroupModelData", "EmployeeDetailsViewModelData", "EditPayModelData", "EditAmountModelData", "LeaveDetailModelData", "Other", null })
			{
				Vm(origin, null).GoToPreviousPage();
			}
			Assert.Equal(new[] { "Landing", "EmployeePayDetails", "EmployeePayDetails", "EmployeePayDetails", "LeaveDeatils True" }, navigations);

			var leave = new EditedLeaveItem { EmployeeId = 101, PayPeriod = "2026-12-13T00:00:00" };
			// With the leave origin and no date, submit calls no manager method. With the employee
			// details origin and a date, it saves the unpaid employee by period and id, and the
			// call's last argument is logged as *.
			Submit(Vm("LeaveDetailModelData", null).With(v => v.LeaveItem = leave).SubmitCommand);
			Assert.Empty(Fake.CallsOf(summary));
			Submit(Vm("EmployeeDetailsViewModelData", new DateTime(2026, 12, 22)).With(v => v.EmployeePayDetails = new EditDcForEmployee { EmployeeId = 106, PayPeriod = "2026-12-13T00:00:00", DaysPaid = 4 }).SubmitCommand);
			Assert.Equal(new[] { "SaveUnpaidEmployee(2026-12-13T00:00:00,106,*)" }, Fake.CallsOf(summary));

			// The submit waits for the edit-pay save: loading lasts until the server answers.
			var editPay = Vm("EditPayModelData", new DateTime(2026, 12, 22)).With(v => v.EditPay = new EditPayForEmployee { EmployeeId = 102, PayPeriod = "2026-12-13T00:00:00", Changes = new EditFieldWrapper() });
			Submit(editPay.SubmitCommand);
			Assert.True(editPay.IsLoading);
		}
	}

	/// <summary>
	/// Runs a setter on a value and returns that same value, so a model can be built, configured
	/// and used inside one expression.
	/// </summary>
	internal static class WithExtension
	{
		public static T With<T>(this T value, Action<T> set)
		{
			set(value);
			return value;
		}
	}
}

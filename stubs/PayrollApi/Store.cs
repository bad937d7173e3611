// Stand-in for the payroll web API (routes in stubs/PayrollApi/ApiHost.cs): the in-memory data loaded from seed.json and the pay rules.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace PayrollApi
{
	public class ApiError : Exception
	{
		public int Code;
		public ApiError(int code, string message) : base(message) { Code = code; }
	}

	public class User { public string Username { get; set; } public string Password { get; set; } public string Roles { get; set; } public bool UseLeaveInWeeks { get; set; } }
	public class Payment { public DateTime PayPeriodEndDate { get; set; } public DateTime DcDate { get; set; } public decimal Amount { get; set; } public int NoOfPays { get; set; } }
	public class Run { public DateTime PayPeriodEndDate { get; set; } public int NormalPayRunStatus { get; set; } public int ManualPayRunStatus { get; set; } public DateTime? DcDate { get; set; } }
	public class Group
	{
		public string PayGroupId { get; set; } public string Name { get; set; } public string PayFrequency { get; set; }
		public DateTime PayPeriodEndDate { get; set; } public DateTime NextDcDateTime { get; set; }
		public List<Run> Runs { get; set; } = new List<Run>();
		public List<Payment> History { get; set; } = new List<Payment>();
	}
	public class Allowance { public string Name { get; set; } public decimal Rate { get; set; } public decimal Quantity { get; set; } public bool EditableQuantity { get; set; } }
	public class Deduction { public string Name { get; set; } public decimal Percent { get; set; } }
	public class Emp
	{
		public int EmployeeId { get; set; } public string Name { get; set; } public string PayGroupId { get; set; }
		public string PayType { get; set; } public decimal Salary { get; set; } public decimal HourlyRate { get; set; }
		public decimal HoursPerDay { get; set; } public decimal DaysPerWeek { get; set; } public byte PaymentUnit { get; set; }
		public List<Allowance> Allowances { get; set; } = new List<Allowance>();
		public List<Deduction> Deductions { get; set; } = new List<Deduction>();
		public Dictionary<string, decimal> Opening { get; set; } = new Dictionary<string, decimal>();
	}
	public class Line { public string Name { get; set; } public decimal Quantity { get; set; } public decimal Rate { get; set; } public decimal Amount { get; set; } public bool EditableQuantity { get; set; } }
	public class Leave
	{
		public int LeaveId { get; set; } public string LeaveCode { get; set; } public DateTime FromDate { get; set; } public DateTime ToDate { get; set; }
		public decimal? Hours { get; set; } public decimal? Days { get; set; } public decimal? Rate { get; set; } public decimal? Amount { get; set; }
		public int? LeaveRequestId { get; set; } public bool? LeaveIsSplit { get; set; }
	}
	public class Packet
	{
		public int PayPacketId { get; set; } public int EmployeeId { get; set; } public DateTime PayPeriod { get; set; }
		public bool IsManual { get; set; } public bool PaidByDc { get; set; } = true;
		public decimal? DaysPaid { get; set; } public DateTime? TempDcDate { get; set; }
		public List<Line> Payments { get; set; } public List<Line> OneOffPayments { get; set; } = new List<Line>();
		public List<Line> Allowances { get; set; } public List<Leave> Leaves { get; set; } = new List<Leave>();
	}

	public class Store
	{
		public List<User> Users { get; set; }
		public List<Group> PayGroups { get; set; }
		public List<Emp> Employees { get; set; }
		public List<Packet> PayPackets { get; set; }
		public TimeSpan SessionLength = TimeSpan.FromMinutes(30);

		class Pin { public string Value; public int Fails; }
		readonly Dictionary<string, (User U, DateTime At)> _sessions = new Dictionary<string, (User, DateTime)>();
		readonly Dictionary<string, int> _failures = new Dictionary<string, int>();
		readonly HashSet<string> _locked = new HashSet<string>();
		readonly Dictionary<string, Pin> _pins = new Dictionary<string, Pin>();
		int _nextPacket, _nextLeave;

		public const string Blank = "0001-01-01T00:00:00";
		public static readonly string[] Codes = { "A", "ALC", "S", "LE", "LT", "BR", "PL", "CP" };
		static readonly string[] TypeNames = { "Annual Leave", "Annual Leave Cash Up", "Sick Leave", "Lieu Earned", "Lieu Taken", "Bereavement Leave", "Parental Leave", "Annual Leave Clearance Payment" };

		/// <summary>Fills the seed's packets from the employees' standard setup and computes the seed's leave lines.</summary>
		public void Init()
		{
			_nextPacket = PayPackets.Select(p => p.PayPacketId).DefaultIfEmpty(0).Max() + 1;
			_nextLeave = PayPackets.SelectMany(p => p.Leaves).Select(l => l.LeaveId).DefaultIfEmpty(0).Max() + 1;
			foreach (var p in PayPackets)
			{
				var std = NewPacket(Emp(p.EmployeeId), p.PayPeriod, p.TempDcDate, p.PayPacketId);
				p.Allowances ??= std.Allowances;
				p.DaysPaid ??= std.DaysPaid;
				if (p.Payments == null)
				{
					p.Payments = std.Payments;
					Apply(p, new Edits { DaysPaid = p.DaysPaid });
				}
				foreach (var l in p.Leaves.Where(l => l.Hours == null))
				{
					var c = Calc(Emp(p.EmployeeId), l.LeaveCode, l.FromDate, l.ToDate, null);
					(l.Hours, l.Days, l.Rate, l.Amount) = (c.Hours, c.Days, c.Rate, c.Amount);
				}
			}
		}

		// ---- sign-in ----
		User FindUser(string name) => Users.FirstOrDefault(u => string.Equals(u.Username, name, StringComparison.OrdinalIgnoreCase));

		object Session(User u)
		{
			var token = Guid.NewGuid().ToString("N");
			_sessions[token] = (u, DateTime.UtcNow);
			return new { Token = token, IsFirstTimeLogin = false, u.Roles, u.UseLeaveInWeeks };
		}

		/// <summary>A PIN is kept per user and device; PinKey(name, "") is the prefix of all the user's PINs.</summary>
		static string PinKey(string name, string device) => (name ?? "").ToLowerInvariant() + "|" + device;

		void CheckLocked(User u)
		{
			if (u != null && _locked.Contains(u.Username))
				throw new ApiError(403, "Login attempt exceeded, please contact your payroll helpdesk.");
		}

		public object Login(string name, string password)
		{
			var u = FindUser(name);
			CheckLocked(u);
			if (u == null || u.Password != password)
			{
				if (u != null && (_failures[u.Username] = _failures.GetValueOrDefault(u.Username) + 1) >= 5)
				{
					_locked.Add(u.Username);
					CheckLocked(u);
				}
				throw new ApiError(401, "Invalid username or password.");
			}
			_failures[u.Username] = 0;
			foreach (var pin in _pins.Where(kv => kv.Key.StartsWith(PinKey(u.Username, ""))))
				pin.Value.Fails = 0;
			return Session(u);
		}

		public object PinLogin(string name, string device, string pin)
		{
			var u = FindUser(name);
			CheckLocked(u);
			if (u == null || !_pins.TryGetValue(PinKey(name, device), out var p))
				throw new ApiError(401, "PIN is not set up on this device.");
			// The third wrong PIN in a row locks the PIN, kept, until the user's next password login.
			if (p.Fails >= 3 || p.Value != pin)
			{
				if (++p.Fails >= 3)
					throw new ApiError(403, "Login attempt exceeded, please log in with your password.");
				throw new ApiError(401, "Incorrect PIN, please try again.");
			}
			p.Fails = 0;
			return Session(u);
		}

		public void SetPin(User u, string device, string newPin, string password)
		{
			if (u.Password != password)
				throw new ApiError(401, "Incorrect password.");
			if (newPin == null || newPin.Length != 4 || !newPin.All(char.IsAsciiDigit))
				throw new ApiError(400, "The PIN must be four digits.");
			_pins[PinKey(u.Username, device)] = new Pin { Value = newPin };
		}

		public User Auth(string key, string name)
		{
			if (key != null && _sessions.TryGetValue(key, out var s) && string.Equals(s.U.Username, name, StringComparison.OrdinalIgnoreCase))
			{
				if (DateTime.UtcNow - s.At <= SessionLength)
					return s.U;
				_sessions.Remove(key);
			}
			throw new ApiError(401, "Token expired");
		}

		// ---- lookups ----
		public Group Group(string id) => PayGroups.FirstOrDefault(g => g.PayGroupId == id) ?? throw new ApiError(404, "Pay group not found.");
		public Emp Emp(int id) => Employees.FirstOrDefault(e => e.EmployeeId == id) ?? throw new ApiError(404, "Employee not found.");
		public Emp Emp(string id) => Emp(int.TryParse(id, out var n) ? n : 0);
		public Packet Packet(int id) => PayPackets.FirstOrDefault(p => p.PayPacketId == id) ?? throw new ApiError(404, "Pay packet not found.");
		public Packet Packet(string id) => Packet(int.TryParse(id, out var n) ? n : 0);
		public Group GroupOf(Emp e) => Group(e.PayGroupId);
		public Packet Normal(int emp, DateTime period) => PayPackets.FirstOrDefault(p => p.EmployeeId == emp && !p.IsManual && p.PayPeriod.Date == period.Date);
		public IEnumerable<Packet> InPeriod(Group g, DateTime period) =>
			PayPackets.Where(p => p.PayPeriod.Date == period.Date && Emp(p.EmployeeId).PayGroupId == g.PayGroupId);

		public (Packet P, Leave L) FindLeave(string id)
		{
			int.TryParse(id, out var n);
			foreach (var p in PayPackets)
				foreach (var l in p.Leaves)
					if (l.LeaveId == n)
						return (p, l);
			throw new ApiError(404, "Leave item not found.");
		}

		public static DateTime Date(string s, string what)
		{
			var inv = CultureInfo.InvariantCulture;
			if (DateTime.TryParseExact(s, new[] { "yyyy-MM-dd'T'HH:mm:ss", "yyyy-MM-dd", "yyyy-MM-dd'T'HH:mm:ss.FFFFFFF" }, inv, DateTimeStyles.None, out var d)
				|| DateTime.TryParse(s, inv, DateTimeStyles.None, out d))
				return d;
			throw new ApiError(400, "Invalid " + what + ".");
		}

		/// <summary>The named period, or the group's current one when none is given.</summary>
		public static DateTime Period(string s, Group g) => string.IsNullOrEmpty(s) ? g.PayPeriodEndDate : Date(s, "pay period").Date;

		public static string Fmt(DateTime? d) => d == null ? Blank : d.Value.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture);

		// ---- pay runs ----
		public Run Run(Group g, DateTime period)
		{
			var r = g.Runs.FirstOrDefault(x => x.PayPeriodEndDate.Date == period.Date);
			if (r == null)
			{
				var h = g.History.FirstOrDefault(x => x.PayPeriodEndDate.Date == period.Date);
				var st = period.Date < g.PayPeriodEndDate.Date ? 2 : 0;
				g.Runs.Add(r = new Run { PayPeriodEndDate = period.Date, NormalPayRunStatus = st, ManualPayRunStatus = st, DcDate = h?.DcDate });
			}
			return r;
		}

		/// <summary>Refuses a change to packets of a run that has been processed.</summary>
		public void Writable(Group g, DateTime period, bool manual)
		{
			var r = Run(g, period);
			var st = manual ? r.ManualPayRunStatus : r.NormalPayRunStatus;
			if (st == 1)
				throw new ApiError(400, "The Pay Group has been processed, awaiting authorisation.");
			if (st == 2)
				throw new ApiError(400, "The pay run has been authorised.");
		}

		public void Writable(Packet p) => Writable(GroupOf(Emp(p.EmployeeId)), p.PayPeriod, p.IsManual);

		public object PayRun(Group g, DateTime period, bool list)
		{
			var r = Run(g, period);
			var ps = InPeriod(g, period).ToList();
			var normal = ps.Where(p => !p.IsManual).ToList();
			var manual = ps.Where(p => p.IsManual).ToList();
			var manualDc = manual.Where(p => p.PaidByDc).ToList();
			if (list)
				return new
				{
					g.PayGroupId, g.Name, g.PayFrequency, PayPeriodEndDate = Fmt(period), NextDcDateTime = Fmt(g.NextDcDateTime),
					r.NormalPayRunStatus, r.ManualPayRunStatus, NoOfNormalPays = normal.Count, NoOfManualPays = manual.Count,
					NormalDcAmount = normal.Sum(Net), ManualPayDcAmount = manualDc.Sum(Net)
				};
			return new
			{
				g.PayGroupId, NoOfNormalPays = normal.Count, NormalDcAmount = normal.Sum(Net), NoOfManualPaysDc = manualDc.Count,
				NoOfManualPaysNonDc = manual.Count - manualDc.Count, ManualPayDcAmount = manualDc.Sum(Net), DcDate = Fmt(r.DcDate),
				PayPeriodEndDate = Fmt(period), NextDcDateTime = Fmt(g.NextDcDateTime), r.NormalPayRunStatus, r.ManualPayRunStatus
			};
		}

		public object LastPayments(Group g)
		{
			var done = g.Runs.Where(r => r.NormalPayRunStatus == 2 && !g.History.Any(h => h.PayPeriodEndDate.Date == r.PayPeriodEndDate.Date))
				.Select(r => { var ps = InPeriod(g, r.PayPeriodEndDate).ToList(); return new Payment { PayPeriodEndDate = r.PayPeriodEndDate, DcDate = r.DcDate ?? g.NextDcDateTime, Amount = ps.Sum(Net), NoOfPays = ps.Count }; });
			return new { Payments = g.History.Concat(done).OrderByDescending(h => h.PayPeriodEndDate).Take(5).ToList() };
		}

		public string Process(Group g, DateTime period, string dc, bool manual)
		{
			var r = Run(g, period);
			if ((manual ? r.ManualPayRunStatus : Math.Max(r.NormalPayRunStatus, r.ManualPayRunStatus)) == 1)
				throw new ApiError(400, "The Pay Group has been processed, awaiting authorisation.");
			if (manual ? r.ManualPayRunStatus == 2 : r.NormalPayRunStatus == 2)
				throw new ApiError(400, "The pay run has been authorised.");
			if (string.IsNullOrWhiteSpace(dc))
				throw new ApiError(400, "Please select a direct credit date.");
			r.DcDate = Date(dc, "direct credit date");
			r.ManualPayRunStatus = 2;
			if (!manual)
				r.NormalPayRunStatus = 2;
			return "Pay run processed and authorised.";
		}

		// ---- pay packets ----
		static int Mult(string freq) => freq == "F" ? 2 : freq == "M" ? 4 : 1;
		public int Mult(Emp e) => Mult(GroupOf(e).PayFrequency);
		public static decimal Hpw(Emp e) => e.HoursPerDay * e.DaysPerWeek;
		public decimal StdQty(Emp e) => Hpw(e) * Mult(e);
		public static decimal HourRate(Emp e) => e.PayType == "Salary" ? (Hpw(e) == 0 ? 0 : Math.Round(e.Salary / 52 / Hpw(e), 4)) : e.HourlyRate;
		static decimal R2(decimal v) => Math.Round(v, 2);

		/// <summary>The employee's standard packet (id 0 takes the next id, -1 is an unsaved packet).</summary>
		public Packet NewPacket(Emp e, DateTime period, DateTime? dc, int id = 0)
		{
			var m = Mult(e);
			var q = Hpw(e) * m;
			var pay = e.PayType == "Salary"
				? new Line { Name = "Salary", Quantity = q, Rate = R2(e.Salary / (m == 1 ? 52 : m == 2 ? 26 : 12)) }
				: new Line { Name = "Ordinary Hours", Quantity = q, Rate = e.HourlyRate };
			pay.Amount = pay.Name == "Salary" ? pay.Rate : R2(q * pay.Rate);
			pay.EditableQuantity = true;
			return new Packet
			{
				PayPacketId = id == 0 ? _nextPacket++ : id, EmployeeId = e.EmployeeId, PayPeriod = period.Date, DaysPaid = e.DaysPerWeek * m,
				TempDcDate = dc, Payments = new List<Line> { pay },
				Allowances = e.Allowances.Select(a => new Line { Name = a.Name, Quantity = a.Quantity, Rate = a.Rate, Amount = R2(a.Quantity * a.Rate), EditableQuantity = a.EditableQuantity }).ToList()
			};
		}

		public Packet AddPacket(Emp e, DateTime period, DateTime? dc)
		{
			var p = NewPacket(e, period, dc);
			PayPackets.Add(p);
			return p;
		}

		decimal Gross(Packet p) => p.Payments.Sum(l => l.Amount) + p.Leaves.Sum(l => l.Amount ?? 0) + p.OneOffPayments.Sum(l => l.Amount) + p.Allowances.Sum(l => l.Amount);
		List<Line> Deductions(Packet p) { var g = Gross(p); return Emp(p.EmployeeId).Deductions.Select(d => new Line { Name = d.Name, Rate = d.Percent, Amount = R2(g * d.Percent / 100) }).ToList(); }
		public decimal Net(Packet p) => Gross(p) - Deductions(p).Sum(d => d.Amount);

		public object View(Packet p)
		{
			var e = Emp(p.EmployeeId);
			object Plain(Line l) => new { l.Name, l.Quantity, l.Rate, l.Amount };
			object Edit(Line l) => new { l.Name, l.Quantity, l.Rate, l.Amount, l.EditableQuantity };
			return new
			{
				p.PayPacketId, EmployeeName = e.Name, NetPay = Net(p), p.DaysPaid, p.TempDcDate,
				Payments = p.Payments.Select(Edit),
				Leaves = p.Leaves.Select(l => new { Name = TypeName(l.LeaveCode), Quantity = (Unit(e, l.LeaveCode) == "Days" ? l.Days : l.Hours) ?? 0, Rate = l.Rate ?? 0, Amount = l.Amount ?? 0, l.LeaveId }),
				OneOffPayments = p.OneOffPayments.Select(Plain), Allowances = p.Allowances.Select(Edit), Deductions = Deductions(p).Select(Plain),
				EmployeeInfo = new { e.PayType, PayFrequency = GroupOf(e).PayFrequency, e.DaysPerWeek, e.HoursPerDay, e.PaymentUnit }
			};
		}

		public object Summary(Group g, DateTime period)
		{
			var ps = InPeriod(g, period).ToList();
			object Row(Emp e, Packet p) => new { e.EmployeeId, EmployeeName = e.Name, AmountPaid = p == null ? 0 : Net(p), PayPacketId = p?.PayPacketId ?? -1 };
			return new
			{
				EmployeeNormalPays = Employees.Where(e => e.PayGroupId == g.PayGroupId).Select(e => Row(e, ps.FirstOrDefault(p => p.EmployeeId == e.EmployeeId && !p.IsManual))).ToList(),
				EmployeeManualPays = ps.Where(p => p.IsManual).Select(p => Row(Emp(p.EmployeeId), p)).ToList()
			};
		}

		public class Field { public string Name { get; set; } public decimal Quantity { get; set; } public decimal Rate { get; set; } public decimal Amount { get; set; } public string Type { get; set; } }
		public class Edits { public List<Field> ChangesMade { get; set; } public decimal? DaysPaid { get; set; } public string DcDate { get; set; } }

		/// <summary>Applies days paid (pro-rating the normal pay) and the changed lines, found by name in their section.</summary>
		public void Apply(Packet p, Edits b)
		{
			var e = Emp(p.EmployeeId);
			if (b.DaysPaid != null)
			{
				if (b.DaysPaid < 0 || b.DaysPaid > 99.99m)
					throw new ApiError(400, "Days paid must be between 0 and 99.99.");
				p.DaysPaid = b.DaysPaid;
				foreach (var l in p.Payments.Where(l => l.Name == "Salary" || l.Name == "Ordinary Hours"))
				{
					l.Quantity = b.DaysPaid.Value * e.HoursPerDay;
					l.Amount = R2(l.Name == "Salary" ? (StdQty(e) == 0 ? 0 : l.Rate / StdQty(e) * l.Quantity) : l.Quantity * l.Rate);
				}
			}
			foreach (var f in b.ChangesMade ?? new List<Field>())
			{
				if (f.Type == "Leaves")
				{
					var lv = p.Leaves.FirstOrDefault(l => TypeName(l.LeaveCode) == f.Name) ?? throw new ApiError(400, "There is no " + f.Name + " line in Leaves.");
					(lv.Hours, lv.Rate, lv.Amount) = (f.Quantity, f.Rate, f.Amount);
					continue;
				}
				var list = f.Type == "Payments" ? p.Payments : f.Type == "OneOffPayments" ? p.OneOffPayments : f.Type == "Allowances" ? p.Allowances : null;
				var line = list?.FirstOrDefault(l => l.Name == f.Name) ?? throw new ApiError(400, "There is no " + f.Name + " line in " + f.Type + ".");
				(line.Quantity, line.Rate, line.Amount) = (f.Quantity, f.Rate, f.Amount);
			}
			if (!string.IsNullOrEmpty(b.DcDate))
				p.TempDcDate = Date(b.DcDate, "direct credit date").Date;
		}

		// ---- leave ----
		public static string TypeName(string code) => Array.IndexOf(Codes, code) is var i && i >= 0 ? TypeNames[i] : code;
		static string Cat(string code) => code == "A" || code == "ALC" || code == "CP" ? "A" : code == "S" ? "S" : code == "LE" || code == "LT" ? "L" : null;
		static string CatName(string cat) => cat == "A" ? "Annual Leave" : cat == "S" ? "Sick Leave" : "Lieu";
		static bool Earned(string code) => code.EndsWith("E");
		public static string Unit(Emp e, string code) => Cat(code) == "A" ? (e.PaymentUnit == 1 ? "Days" : "Hours") : code == "S" || code == "BR" ? "Days" : "Hours";
		static bool Weekly(User u, string code) => u != null && u.UseLeaveInWeeks && (code == "A" || code == "ALC");
		static decimal Weeks(Emp e, Leave l) => e.DaysPerWeek == 0 ? 0 : R2((l.Days ?? 0) / e.DaysPerWeek);

		public (DateTime From, DateTime To) Range(Emp e, DateTime end) =>
			(GroupOf(e).PayFrequency == "M" ? end.AddDays(1).AddMonths(-1) : end.AddDays(1 - 7 * Mult(e)), end);

		/// <summary>Opening balance less leave taken in saved packets plus leave earned, in the category's unit.</summary>
		public decimal Balance(Emp e, string cat, int exceptLeaveId = 0)
		{
			var unit = Unit(e, cat);
			return e.Opening.GetValueOrDefault(cat) + PayPackets.Where(p => p.EmployeeId == e.EmployeeId).SelectMany(p => p.Leaves)
				.Where(l => Cat(l.LeaveCode) == cat && l.LeaveId != exceptLeaveId)
				.Sum(l => (Earned(l.LeaveCode) ? 1 : -1) * ((unit == "Days" ? l.Days : l.Hours) ?? 0));
		}

		public object Balances(Emp e)
		{
			object Sum(string cat)
			{
				var b = Balance(e, cat);
				var unit = Unit(e, cat);
				var wk = cat != "A" ? (decimal?)null : R2(unit == "Days" ? (e.DaysPerWeek == 0 ? 0 : b / e.DaysPerWeek) : (Hpw(e) == 0 ? 0 : b / Hpw(e)));
				return new { LeaveCode = cat, Name = CatName(cat), Balance = b, Unit = unit, Balances = new decimal?[] { unit == "Hours" ? b : null, unit == "Days" ? b : null, wk } };
			}
			return new
			{
				LeaveSummaries = new[] { Sum("A"), Sum("S"), Sum("L") },
				LeaveTypes = Codes.Select(c => new { Name = TypeName(c), LeaveCode = c, Unit = Unit(e, c) })
			};
		}

		/// <summary>Hours and days from the weekdays between the dates, priced at the hourly rate (or the given one).</summary>
		public Leave Calc(Emp e, string code, DateTime from, DateTime to, decimal? rate)
		{
			if (Array.IndexOf(Codes, code) < 0)
				throw new ApiError(400, "Unknown leave code.");
			if (to.Date < from.Date)
				throw new ApiError(400, "The to date must be on or after the from date.");
			decimal days = 0;
			for (var d = from.Date; d <= to.Date; d = d.AddDays(1))
				if (d.DayOfWeek != DayOfWeek.Saturday && d.DayOfWeek != DayOfWeek.Sunday)
					days++;
			var l = new Leave { LeaveCode = code, FromDate = from, ToDate = to, Days = days, Hours = days * e.HoursPerDay, Rate = rate ?? HourRate(e) };
			l.Amount = Earned(code) ? 0 : R2(l.Hours.Value * l.Rate.Value);
			return l;
		}

		/// <summary>A LeaveDetailsResponse; the rate is weekly for a user who keeps annual leave in weeks.</summary>
		public object LeaveView(Emp e, int packetId, Leave l, DateTime period, User u)
		{
			var unit = Unit(e, l.LeaveCode);
			var warnings = new List<string>();
			var (start, end) = Range(e, period);
			if (l.LeaveCode != "ALC" && (l.FromDate.Date < start || l.ToDate.Date > end))
				warnings.Add($"The leave dates are outside the pay period ({start:dd MMM yyyy} to {end:dd MMM yyyy}).");
			var cat = Cat(l.LeaveCode);
			if (cat != null && !Earned(l.LeaveCode))
			{
				var bal = Balance(e, cat, l.LeaveId);
				if ((unit == "Days" ? l.Days : l.Hours) > bal)
					warnings.Add($"The leave is more than the {CatName(cat)} balance of {bal:0.##} {unit}.");
			}
			return new
			{
				l.LeaveId, PayPacketId = packetId, l.LeaveCode, l.FromDate, l.ToDate, l.Hours, l.Days,
				Duration = new decimal?[] { l.Hours, l.Days, Weeks(e, l) },
				Rate = Weekly(u, l.LeaveCode) ? R2(l.Rate.Value * Hpw(e)) : l.Rate, l.Amount,
				DisplayRateAndAmount = !Earned(l.LeaveCode), DisplayDays = unit == "Days", l.LeaveIsSplit,
				Warnings = warnings.Count > 0 ? warnings : null, l.LeaveRequestId, HoursPerWeek = Hpw(e), DaysPerWeek = e.DaysPerWeek
			};
		}

		/// <summary>GET /leavehoursandrates/v1/{emp}: the leave computed for the asked dates (an existing line keeps its id, rate and flags).</summary>
		public object LeaveHours(Emp e, string leaveId, string packetId, string code, string period, string from, string to, User u)
		{
			Leave old = int.TryParse(leaveId, out var id) && id > 0 ? FindLeave(leaveId).L : null;
			Packet p = int.TryParse(packetId, out var pid) && pid > 0 ? Packet(pid) : null;
			var end = p?.PayPeriod ?? Period(period, GroupOf(e));
			Leave l;
			if (code == "ALC")
			{
				l = Calc(e, code, end, end, old?.Rate);
				(l.Hours, l.Days, l.Amount) = old?.LeaveCode == "ALC" ? (old.Hours, old.Days, old.Amount) : (0m, 0m, 0m);
			}
			else
				l = Calc(e, code, string.IsNullOrEmpty(from) ? end : Date(from, "from date"), string.IsNullOrEmpty(to) ? end : Date(to, "to date"), old?.Rate);
			(l.LeaveId, l.LeaveRequestId, l.LeaveIsSplit) = (old?.LeaveId ?? -1, old?.LeaveRequestId, old?.LeaveIsSplit);
			return LeaveView(e, p?.PayPacketId ?? -1, l, end, u);
		}

		public class LeaveBody
		{
			public int LeaveId { get; set; } public int PayPacketId { get; set; } public string LeaveCode { get; set; } public string FromDate { get; set; } public string ToDate { get; set; }
			public decimal? Hours { get; set; } public decimal? Days { get; set; } public decimal? Rate { get; set; } public bool? LeaveIsSplit { get; set; } public int? LeaveRequestId { get; set; } public string DcDate { get; set; }
		}

		/// <summary>POST /leaveitem/v1/{emp}: adds (LeaveId -1) or replaces a leave line, making the standard packet first when there is none.</summary>
		public int SaveLeave(Emp e, string period, LeaveBody b, User u)
		{
			Packet p;
			Leave l;
			if (b.LeaveId > 0)
				(p, l) = FindLeave(b.LeaveId.ToString());
			else
			{
				l = new Leave { LeaveId = -1, LeaveRequestId = b.LeaveRequestId, LeaveIsSplit = b.LeaveIsSplit };
				if (b.PayPacketId > 0)
					p = Packet(b.PayPacketId);
				else
				{
					var end = Period(period, GroupOf(e));
					Writable(GroupOf(e), end, false);
					p = Normal(e.EmployeeId, end) ?? AddPacket(e, end, null);
				}
			}
			if (p.EmployeeId != e.EmployeeId)
				throw new ApiError(404, "Pay packet not found.");
			Writable(p);
			var c = Calc(e, b.LeaveCode, Date(b.FromDate, "from date"), Date(b.ToDate, "to date"), null);
			// In weeks mode the screen hides the hours of an employee whose leave is in days: the days sent price it.
			var byDays = Weekly(u, b.LeaveCode) && Unit(e, b.LeaveCode) == "Days";
			var hours = b.Hours > 0 && !byDays ? b.Hours.Value : b.Days > 0 ? b.Days.Value * e.HoursPerDay : c.Hours.Value;
			var rate = b.Rate > 0 ? (Weekly(u, b.LeaveCode) && Hpw(e) > 0 ? Math.Round(b.Rate.Value / Hpw(e), 4) : b.Rate.Value) : c.Rate.Value;
			(l.LeaveCode, l.FromDate, l.ToDate, l.Hours, l.Rate) = (b.LeaveCode, c.FromDate, c.ToDate, hours, rate);
			l.Days = b.Days > 0 ? b.Days : e.HoursPerDay == 0 ? 0 : R2(hours / e.HoursPerDay);
			l.Amount = Earned(l.LeaveCode) ? 0 : R2(hours * rate);
			if (l.LeaveId == -1)
			{
				l.LeaveId = _nextLeave++;
				p.Leaves.Add(l);
			}
			if (!string.IsNullOrEmpty(b.DcDate))
				p.TempDcDate = Date(b.DcDate, "direct credit date").Date;
			return p.PayPacketId;
		}
	}
}

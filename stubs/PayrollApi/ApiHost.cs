// Stand-in for the payroll web API: ASP.NET Core minimal APIs on 127.0.0.1, the routes under /api (Map, below),
// the program's Main and the in-process entry point for tests (ApiHost.Start).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace PayrollApi
{
	/// <summary>A running stand-in; BaseUrl ends in /api.</summary>
	public sealed class ApiServer : IDisposable
	{
		internal WebApplication App;
		internal Store Store;
		bool _stopped;

		public string BaseUrl { get; internal set; }

		/// <summary>How long a sign-in key stays valid; changing it applies to keys already given out.</summary>
		public TimeSpan SessionLength
		{
			get { return Store.SessionLength; }
			set { Store.SessionLength = value; }
		}

		public void Stop()
		{
			if (_stopped)
				return;
			_stopped = true;
			App.StopAsync().GetAwaiter().GetResult();
			App.DisposeAsync().AsTask().GetAwaiter().GetResult();
		}

		public void Dispose() { Stop(); }
	}

	public static class ApiHost
	{
		class DateConv : JsonConverter<DateTime>
		{
			public override DateTime Read(ref Utf8JsonReader r, Type t, JsonSerializerOptions o) => Store.Date(r.GetString(), "date");
			public override void Write(Utf8JsonWriter w, DateTime v, JsonSerializerOptions o) => w.WriteStringValue(Store.Fmt(v));
		}

		static readonly JsonSerializerOptions Json = new JsonSerializerOptions { PropertyNamingPolicy = null, PropertyNameCaseInsensitive = true, Converters = { new DateConv() } };

		record Reply(int Code, object Body);
		class Ctx
		{
			public HttpContext H;
			public User U;
			public string Body;
			public string R(string k) => H.Request.RouteValues[k]?.ToString();
			public string Q(string k) => H.Request.Query[k].ToString();
			public string Hd(string k) => H.Request.Headers[k].ToString();
			public T B<T>()
			{
				try { return JsonSerializer.Deserialize<T>(Body, Json) ?? throw new JsonException(); }
				catch (JsonException) { throw new ApiError(400, "Invalid request body."); }
			}
		}
		class Creds { public string Username { get; set; } public string Password { get; set; } }
		class ClearList { public PacketRef[] PayPackets { get; set; } }
		class PacketRef { public int PayPacketId { get; set; } }

		/// <summary>Starts the stand-in in-process on a free loopback port with a fresh copy of the seed.</summary>
		public static ApiServer Start()
		{
			var s = Build(new string[0], "http://127.0.0.1:0", 30);
			s.App.StartAsync().GetAwaiter().GetResult();
			s.BaseUrl = s.App.Urls.First().TrimEnd('/') + "/api";
			return s;
		}

		/// <summary>dotnet run --project stubs/PayrollApi -- --urls http://127.0.0.1:5080 [--SessionMinutes 30]</summary>
		public static void Main(string[] args)
		{
			var s = Build(args, null, null);
			s.App.Start();
			Console.WriteLine("Payroll web API stand-in listening on " + string.Join(", ", s.App.Urls) + " (session " + s.SessionLength.TotalMinutes + " min)");
			s.App.WaitForShutdown();
		}

		static ApiServer Build(string[] args, string urls, double? minutes)
		{
			var dir = Path.GetDirectoryName(typeof(ApiHost).Assembly.Location);
			var b = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = dir });
			b.Logging.ClearProviders();
			if (urls != null || string.IsNullOrEmpty(b.Configuration["urls"]))
				b.WebHost.UseUrls(urls ?? "http://127.0.0.1:5080");
			if (minutes == null && double.TryParse(b.Configuration["SessionMinutes"], NumberStyles.Float, CultureInfo.InvariantCulture, out var m))
				minutes = m;
			var store = JsonSerializer.Deserialize<Store>(File.ReadAllText(Path.Combine(dir, "seed.json")), Json);
			store.Init();
			store.SessionLength = TimeSpan.FromMinutes(minutes ?? 30);
			var app = b.Build();
			Map(app, store);
			return new ApiServer { App = app, Store = store };
		}

		/// <summary>Runs a handler under the store's lock: mode 0 open, 1 signed in, 2 signed in and allowed to write.</summary>
		static async Task Exec(HttpContext c, Store st, int mode, Func<Ctx, object> h)
		{
			var x = new Ctx { H = c, Body = await new StreamReader(c.Request.Body).ReadToEndAsync() };
			var code = 200;
			object res;
			lock (st)
			{
				try
				{
					if (mode > 0)
						x.U = st.Auth(x.Hd("X-ApiKey"), x.Hd("X-Username"));
					if (mode > 1 && (x.U.Roles ?? "").Contains('R'))
						throw new ApiError(403, "You do not have permission to make changes.");
					res = h(x);
				}
				catch (ApiError e)
				{
					(code, res) = (e.Code, new { Error = e.Message });
				}
				catch (Exception)
				{
					(code, res) = (500, new { Error = "Oops! Sorry! Something went wrong. Please try again or contact your payroll helpdesk if error persists." });
				}
			}
			if (res is Reply r)
				(code, res) = (r.Code, r.Body);
			c.Response.StatusCode = code;
			if (res != null)
			{
				c.Response.ContentType = "application/json; charset=utf-8";
				await c.Response.WriteAsync(JsonSerializer.Serialize(res, Json));
			}
		}

		static void Map(WebApplication app, Store st)
		{
			void Get(string path, Func<Ctx, object> h) => app.MapGet("/api" + path, c => Exec(c, st, 1, h));
			void Post(string path, int mode, Func<Ctx, object> h) => app.MapPost("/api" + path, c => Exec(c, st, mode, h));
			object Id(int id) => new { PayPacketId = id };

			// Sign-in
			Post("/login/v1", 0, x => { var b = x.B<Creds>(); return st.Login(b.Username, b.Password); });
			Post("/pinlogin/v1", 0, x => st.PinLogin(x.Hd("X-Username"), x.Hd("X-DeviceId"), x.Hd("X-Pin")));
			Post("/pin/v1", 1, x => { st.SetPin(x.U, x.Hd("X-DeviceId"), x.Hd("X-NewPin"), x.B<Creds>().Password); return new Reply(204, null); });

			// Pay groups
			Get("/paygroups/v1", x => new { PayGroups = st.PayGroups.Select(g => st.PayRun(g, g.PayPeriodEndDate, true)).ToList() });
			Get("/paygroup/v1/{id}", x => st.LastPayments(st.Group(x.R("id"))));
			Get("/payrun/v1/{id}", x => { var g = st.Group(x.R("id")); return st.PayRun(g, Store.Period(x.Q("PayPeriod"), g), false); });
			Post("/payrun/v1/{id}", 2, x =>
			{
				var g = st.Group(x.R("id"));
				bool.TryParse(x.Q("isManualPay"), out var manual);
				return new { Message = st.Process(g, Store.Period(x.Q("PayPeriod"), g), x.Q("DcDateTime"), manual) };
			});
			Get("/validonetouchpay/v1/{id}/{period}", x =>
			{
				var g = st.Group(x.R("id"));
				var period = Store.Period(x.R("period"), g);
				st.Writable(g, period, false);
				var ids = st.Employees.Where(e => e.PayGroupId == g.PayGroupId && st.Normal(e.EmployeeId, period) == null).Select(e => e.EmployeeId).ToList();
				if (ids.Count == 0)
					return new { Message = "All employees already have pay packets for this pay period." };
				return new { Employees = string.Join(",", ids), DcDate = (DateTime?)g.NextDcDateTime, g.PayGroupId, PayPeriodDateTime = Store.Fmt(period) };
			});
			Post("/createpaypacket/v2/{id}/{period}/{emp}/{dc}", 2, x =>
			{
				var g = st.Group(x.R("id"));
				var period = Store.Period(x.R("period"), g);
				var e = st.Emp(x.R("emp"));
				if (e.PayGroupId != g.PayGroupId)
					throw new ApiError(404, "Employee not found.");
				if (st.Normal(e.EmployeeId, period) != null)
					return new { Message = e.Name + " already has a pay packet." };
				st.Writable(g, period, false);
				st.AddPacket(e, period, Store.Date(x.R("dc"), "direct credit date").Date);
				return new { };
			});

			// Payment summary and pay packets
			Get("/paymentsummary/v1/{id}", x => { var g = st.Group(x.R("id")); return st.Summary(g, Store.Period(x.Q("PayPeriod"), g)); });
			Get("/paypacket/v1/{id}", x => st.View(st.Packet(x.R("id"))));
			Get("/unpaidemployee/v1/{emp}", x =>
			{
				var e = st.Emp(x.R("emp"));
				var p = st.NewPacket(e, Store.Period(x.Q("PayPeriod"), st.GroupOf(e)), null, -1);
				p.DaysPaid = null;
				return st.View(p);
			});
			Post("/paypacket/v1/{id}", 2, x =>
			{
				var p = st.Packet(x.R("id"));
				st.Writable(p);
				st.Apply(p, x.B<Store.Edits>());
				return Id(p.PayPacketId);
			});
			Post("/clearpay/v1", 2, x =>
			{
				var ps = (x.B<ClearList>().PayPackets ?? new PacketRef[0]).Select(r => st.PayPackets.FirstOrDefault(p => p.PayPacketId == r.PayPacketId)).Where(p => p != null).Distinct().ToList();
				if (ps.Count == 0)
					throw new ApiError(400, "There are no pays to be cleared.");
				ps.ForEach(st.Writable);
				st.PayPackets.RemoveAll(ps.Contains);
				return new { Message = ps.Count + " pays have been cleared." };
			});
			Post("/unpaidemployee/v1/{emp}", 2, x =>
			{
				var e = st.Emp(x.R("emp"));
				var period = Store.Period(x.Q("PayPeriod"), st.GroupOf(e));
				var b = x.B<Store.Edits>();
				st.Writable(st.GroupOf(e), period, false);
				var p = st.Normal(e.EmployeeId, period) ?? st.AddPacket(e, period, null);
				st.Apply(p, b);
				return Id(p.PayPacketId);
			});

			// Leave
			Get("/leavebalances/v1/{emp}", x => st.Balances(st.Emp(x.R("emp"))));
			Get("/leaveitem/v1/{id}", x =>
			{
				var (p, l) = st.FindLeave(x.R("id"));
				return st.LeaveView(st.Emp(p.EmployeeId), p.PayPacketId, l, p.PayPeriod, x.U);
			});
			Get("/leavehoursandrates/v1/{emp}", x => st.LeaveHours(st.Emp(x.R("emp")), x.Q("LeaveId"), x.Q("PayPacketId"), x.Q("LeaveCode"), x.Q("PayPeriod"), x.Q("FromDate"), x.Q("ToDate"), x.U));
			Post("/leaveitem/v1/{emp}", 2, x => Id(st.SaveLeave(st.Emp(x.R("emp")), x.Q("PayPeriod"), x.B<Store.LeaveBody>(), x.U)));
			Post("/clearleaveitem/v1/{id}", 2, x =>
			{
				var (p, l) = st.FindLeave(x.R("id"));
				st.Writable(p);
				p.Leaves.Remove(l);
				return Id(p.PayPacketId);
			});

			app.MapFallback(c => Exec(c, st, 0, x => throw new ApiError(404, "Not found.")));
		}
	}
}

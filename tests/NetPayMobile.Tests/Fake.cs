using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using RestSharp;

namespace NetPayMobile.Tests
{
	/// <summary>
	/// A manager or service that records each call ("Name(arg,arg)", an object argument as "*"); a call answers with what the reply function
	/// gives for its name: a response as it is, other data in a 200 with the body "BODY", or, when that is null, never (the view model then
	/// waits, as on a slow network).
	/// </summary>
	public class Fake : DispatchProxy
	{
		private readonly List<string> _calls = new List<string>();
		private Func<string, object> _reply;

		public static T Of<T>(Func<string, object> reply = null) where T : class
		{
			var fake = DispatchProxy.Create<T, Fake>();
			((Fake)(object)fake)._reply = reply ?? (name => null);
			return fake;
		}

		public static List<string> CallsOf(object fake) => ((Fake)fake)._calls;

		protected override object Invoke(MethodInfo method, object[] args)
		{
			_calls.Add(method.Name + "(" + string.Join(",", (args ?? new object[0]).Select(a => a is string || a is ValueType ? a : "*")) + ")");
			if (method.ReturnType == typeof(string))
			{
				return "W";
			}
			var responseType = method.ReturnType.GetGenericArguments()[0];
			var data = _reply(method.Name);
			if (data == null)
			{
				var pending = Activator.CreateInstance(typeof(TaskCompletionSource<>).MakeGenericType(responseType));
				return pending.GetType().GetProperty("Task").GetValue(pending);
			}
			if (!(data is IRestResponse response))
			{
				response = (IRestResponse)Activator.CreateInstance(typeof(RestResponse<>).MakeGenericType(responseType.GetGenericArguments()[0]));
				response.StatusCode = HttpStatusCode.OK;
				response.Content = "BODY";
				response.GetType().GetProperty("Data").SetValue(response, data);
			}
			return typeof(Task).GetMethod("FromResult").MakeGenericMethod(responseType).Invoke(null, new object[] { response });
		}
	}
}

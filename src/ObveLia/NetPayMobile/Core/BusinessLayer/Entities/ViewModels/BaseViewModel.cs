/*
 * Supplies the shared base for the app's MvvmCross view models: a navigation event that views
 * subscribe to, a loading flag with change notification, and dialog helpers that show a Messages
 * dialog on the current top Android activity. The async dialog helpers wrap button callbacks in a
 * TaskCompletionSource, so callers can await a button press. IsResponseOkAndHandleError turns a
 * failed RestSharp response into an alert, a logout navigation or a landing navigation, and
 * derived view models call it after each request.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Android.App;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Droid.Platform;
using Cirrious.MvvmCross.ViewModels;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.WebResponses;
using ObveLia.NetPayMobile.Core.BusinessLayer.Managers.Contracts;
using MyPayAndroid.Fragments.Dialogs;
using RestSharp;

namespace ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels
{
    public abstract class BaseViewModel : MvxViewModel
    {
        /// <summary>
        /// Signature of OnNavigationRequest; the name is one of the Nav constants or a screen name
        /// string, and arguments is passed through unchanged, possibly null.
        /// </summary>
        public delegate void NavigationRequest(string navigationName, object arguments);

        /// <summary>
        /// Selects how ShowDialog wires buttons: Dipole adds positive and negative buttons, while
        /// Neutral adds only a positive button bound to the neutral handler.
        /// </summary>
        public enum AlertDialogType
        {
            Dipole = 0,
            Neutral = 1
        }

        //Global Navigations
        public const string NavLogout = "Logout";
        public const string NavLanding = "Landing";
        public const string NavConfirmPassword = "ConfirmPassword";
        public const string NavLoginPage = "LoginPage";

        private bool _isLoading;

        public BaseViewModel()
        {
            //Forcing all devices to en-NZ.
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture("en-NZ");
        }
        /// <summary>
        /// Resolved on every read, so it returns whichever activity is on top when a dialog is
        /// shown, not the one on top when the view model was built.
        /// </summary>
        protected Activity CurrentActivity { get { return Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity; } }

        public event NavigationRequest OnNavigationRequest;

        /// <summary>
        /// With no subscriber attached, the request is dropped without any error.
        /// </summary>
        public void RequestNavigation(string navigationName, object arguments = null)
        {
            if (OnNavigationRequest != null)
            {
                OnNavigationRequest(navigationName, arguments);
            }
        }

        /// <summary>
        /// Only 200 and 204 count as success; every other status, including other 2xx codes such as
        /// 201, is treated as a failure.
        /// </summary>
        public bool IsResponseOk<T>(IRestResponse<T> response) where T : BaseResponse
        {
            return response.StatusCode == System.Net.HttpStatusCode.OK || response.StatusCode == System.Net.HttpStatusCode.NoContent;
        }

        /// <summary>
        /// Returns the same result as IsResponseOk, but on failure also shows at most one dialog or
        /// requests one navigation. Cases are checked in order: a 503 status, then Error text, then
        /// Message text, then a generic alert. Example: a 401 whose Error is "Token expired"
        /// lowercases to contain "token expired", so the view is asked for Logout and no alert is
        /// shown.
        /// </summary>
        public bool IsResponseOkAndHandleError<T>(IRestResponse<T> response) where T : BaseResponse
        {
            var isResponseOk = IsResponseOk(response);
            if (!isResponseOk)
            {
                var isGenericError = false;

                if (response.StatusCode == System.Net.HttpStatusCode.ServiceUnavailable)
                {
                    ShowAlertAsync("There is a problem connecting to NetPay, please check your internet connection and try again.");
                    return false;
                }
                else
                {
                    if (response.Data != null)
                    {
                        if (!string.IsNullOrWhiteSpace(response.Data.Error))
                        {
                            // ToLower makes these two checks case-insensitive substring matches,
                            // whereas the two messages below must match exactly, including
                            // punctuation.
                            if (response.Data.Error.ToLower().Contains("token expired"))
                            {
                                RequestNavigation(NavLogout, null);
                                return false;
                            }
                            else if (response.Data.Error.ToLower().Contains("login attempt exceeded"))
                            {
                                return false;
                            }

                            //Handle specific messages
                            else if (response.Data.Error == "The Pay Group has been processed, awaiting authorisation."
                                || response.Data.Error == "Oops! Sorry! Something went wrong. Please try again or contact your payroll helpdesk if error persists.")
                            {
                                // A local async void function lets the confirm dialog be awaited
                                // without making this method async; this method carries on at
                                // once. The negative button text is empty, and OK navigates to
                                // Landing.
                                async void action() 
                                {
                                    if (await ShowConfirmAsync(response.Data.Error, "OK", string.Empty))
                                    {
                                        RequestNavigation(NavLanding, null);
                                    }
                                }
                                action();
                            }
                            else {
                                ShowAlertAsync(response.Data.Error);
                            }
                        }
                        else if (!string.IsNullOrWhiteSpace(response.Data.Message))
                        {
                            ShowAlertAsync(response.Data.Message);
                        }
                        else
                        {
                            isGenericError = true;
                        }
                    }
                    else
                    {
                        isGenericError = true;
                    }
                }

                // Reached when Data is null or when both Error and Message are blank.
                if (isGenericError)
                {
                    ShowAlertAsync("There is a problem connecting to NetPay, please try again.");
                }
            }

            return isResponseOk;
        }

        public void HandleUncaughtException(Exception ex)
        {
            ShowAlertAsync("There is a problem with the connection, please try again.");
        }

        /// <summary>
        /// Most request methods in the derived view models set this true before a request and false
        /// after it, including in their catch blocks, so a bound busy indicator is cleared even
        /// when a call throws.
        /// </summary>
        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                RaisePropertyChanged(() => IsLoading);
            }
        }

        protected string GetUserRoles(IBaseManager manager)
        {
            return manager.GetUserRoles();
        }

        protected bool IsUserReadOnly(IBaseManager manager)
        {
            // String.Contains is a case-sensitive substring test, so an uppercase R anywhere in
            // the roles string makes this true.
            return manager.GetUserRoles().Contains("R");
        }

        /// <summary>
        /// Example: () =&gt; IsLoading yields "IsLoading"; a body that is not a member access, such
        /// as a method call, throws ArgumentException.
        /// </summary>
        public string GetPropertyName<T>(Expression<Func<T>> propertyExpression)
        {
            var memberExpression = propertyExpression.Body as MemberExpression;
            if (memberExpression == null)
            {
                throw new ArgumentException("bad parameter - correct form: ()=><Class>.<Property>");
            }

            return memberExpression.Member.Name;
        }

        /// <summary>
        /// Each call begins a new fragment transaction on the current top activity and shows the
        /// dialog under the tag messageDialogFragment. For Neutral, only neutralHandler and
        /// positiveButtonText are used.
        /// </summary>
        protected void ShowDialog(string title, string message, bool cancelable, EventHandler neutralHandler, EventHandler positiveHandler, EventHandler negativeHandler, AlertDialogType alertDialogType, string positiveButtonText = "OK", string negativeButtonText = "Cancel")
        {
            var ft = CurrentActivity.FragmentManager.BeginTransaction();
            var dialog = new Messages(CurrentActivity, message);
            dialog.Cancelable = cancelable;
            dialog.SetTitle(title);

            if (alertDialogType == AlertDialogType.Dipole)
            {
                dialog.SetPositiveButton(positiveButtonText, positiveHandler);
                dialog.SetNegativeButton(negativeButtonText, negativeHandler);
            }
            else
            {
                dialog.SetPositiveButton(positiveButtonText, neutralHandler);
            }

            dialog.Show(ft, "messageDialogFragment");
        }

        protected Task ShowAlertAsync(string message)
        {
            // The task completes when the OK button's handler sets the result; the dialog is
            // created non-cancelable.
            var tcs = new TaskCompletionSource<object>();

            ShowDialog(
                string.Empty,
                message,
                false,
                (s, a) => tcs.SetResult(null),
                null,
                null,
                AlertDialogType.Neutral
            );

            return tcs.Task;
        }

        protected Task ShowAlertAsync(string title, string message)
        {
            var tcs = new TaskCompletionSource<object>();

            ShowDialog(
                title,
                message,
                false,
                (s, a) => tcs.SetResult(null),
                null,
                null,
                AlertDialogType.Neutral
            );

            return tcs.Task;
        }

        protected Task<bool> ShowConfirmAsync(string message, string positiveButtonText, string negativeButtonText, bool cancel = false)
        {
            // Resolves true for the positive button and false for the negative one; the dialog has
            // no title and is not cancelable.
            var tcs = new TaskCompletionSource<bool>();

            ShowDialog(
                string.Empty,
                message,
                false,
                null,
                (a, s) => tcs.SetResult(true), // positive result
                (a, s) => tcs.SetResult(false), // negative result
                AlertDialogType.Dipole,
                positiveButtonText,
                negativeButtonText
            );

            return tcs.Task;
        }

        protected Task<bool> ShowConfirmAsync(string title, string message, string positiveButtonText, string negativeButtonText, bool cancel = false)
        {
            // Here cancel is passed through as the dialog's cancelable setting.
            var tcs = new TaskCompletionSource<bool>();

            ShowDialog(
                title,
                message,
                cancel,
                null,
                (a, b) => tcs.SetResult(true), // positive result
                (a, b) => tcs.SetResult(false), // negative result
                AlertDialogType.Dipole,
                positiveButtonText,
                negativeButtonText
            );

            return tcs.Task;
        }
    }
}

/*
 * Runs the pay groups screen as a local HTML page inside a WebView, with a side drawer around it.
 * Data flows both ways through the page. When the view model changes a query property, the handler
 * runs that text as JavaScript in the page. URLs the page tries to load are passed back to the
 * view model by HybridWebViewClient. Navigation requests from the view model start other
 * activities and pass data as intent extras.
 */
using Android.App;
using Android.Content;
using ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels.PayGroups;
using Cirrious.MvvmCross.Ioc;
using RestSharp;
using Android.Widget;
using Android.Webkit;
using Android.Support.V4.Widget;
using ObveLia.NetPayMobile.AndroidApp.Activities.PayGroups.PaymentSummary;
using ObveLia.NetPayMobile.AndroidApp.Activities.PayGroups.DcDate;
using System.ComponentModel;
using System.Collections.Generic;
using Android.OS;
using Newtonsoft.Json;
using Cirrious.MvvmCross.Droid.Platform;
using Android.Views;
using Android.Support.Design.Widget;
using Android.Support.V4.View;
using System;
using Android.Runtime;
using Newtonsoft.Json.Linq;

namespace ObveLia.NetPayMobile.AndroidApp.Activities.PayGroups
{
	[Activity(MainLauncher = false, HardwareAccelerated = true, Label = "Pay Groups", Theme = "@style/myAppWithTitleBar", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, NoHistory = true)]
    public class PayGroupsActivity : DrawerActivity
    {
        /// <summary>
        /// Hides the base property with a typed view. The cast throws if the base view model is not
        /// a PayGroupsViewModel.
        /// </summary>
        public new PayGroupsViewModel ViewModel
        {
            get { return (PayGroupsViewModel)base.ViewModel; }
            set { base.ViewModel = value; }
        }

        private WebView webView;

        /// <summary>
        /// Inflates the layout and configures the WebView. HandleViewModelPropertyChanged relies on
        /// the webView field assigned here.
        /// </summary>
        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();

            SetContentView(Resource.Layout.activity_pay_groups);

            webView = FindViewById<WebView>(Resource.Id.webView);
            webView.VerticalScrollBarEnabled = false;
            webView.Settings.AllowUniversalAccessFromFileURLs = true;
            webView.Settings.JavaScriptEnabled = true;
            // The client is installed before LoadUrl, so navigations started by the page are
            // routed to the view model.
            webView.SetWebViewClient(new HybridWebViewClient(ViewModel));
            // The current theme name is passed to the page as the "source" query parameter.
            webView.LoadUrl("file:///android_asset/Web/PayGroups.html" + "?source=" + ResourceManager.ThemeName);
            webView.SetScrollContainer(false);
            webView.Settings.DomStorageEnabled = true;

            drawer = FindViewById<DrawerLayout>(Resource.Id.drawer_layout);

            // MyTouchListener returns false, so the WebView still handles every touch after the
            // listener adjusts it.
            webView.SetOnTouchListener(new MyTouchListener());

            FindViewById<TextView>(Resource.Id.button_open_settings).Click += (a, b) =>
            {
                StartActivity(typeof(SettingsActivity));
            };

            FindViewById<TextView>(Resource.Id.button_close_drawer).Click += (a, b) =>
            {
                drawer.CloseDrawers();
            };
        }

        /// <summary>
        /// Chooses the target screen by navigation name. Any name not matched below is ignored.
        /// </summary>
        public override void OnNavigationRequest(string navigationName, object parameter)
        {
            if (navigationName == ObveLia.NetPayMobile.Core.BusinessLayer.Constants.NavigationConstants.ProcessAndAuthorise)
            {
                Intent processAndAuthorise = new Intent(this, typeof(ProcessAndAuthoriseActivity));
                // The parameter is serialized to JSON under "PayGroupsResponse".
                // ProcessAndAuthoriseActivity deserializes that same key as a PayGroupsResponse.
                processAndAuthorise.PutExtra("PayGroupsResponse", SimpleJson.SerializeObject(parameter));

                this.StartActivity(processAndAuthorise);
            }
            else if (navigationName == ObveLia.NetPayMobile.Core.BusinessLayer.Constants.NavigationConstants.Logout)
            {
                NavigateToLoginPage();
            }
            else if (navigationName == ObveLia.NetPayMobile.Core.BusinessLayer.Constants.NavigationConstants.PaymentSummary)
            {
                // The cast throws unless the parameter is a Dictionary<string, string>. A missing
                // key leaves its out value null, and that null is put into the extra.
                var data = (Dictionary<string, string>)parameter;
                Intent paymentSummary = new Intent(this, typeof(Activities.PayGroups.PaymentSummary.PaymentSummaryActivity));
                string payGroupId;
                data.TryGetValue("PayGroupId", out payGroupId);
                string payPeriod;
                data.TryGetValue("PayPeriod", out payPeriod);
                paymentSummary.PutExtra("PayGroupId", payGroupId);
                paymentSummary.PutExtra("PayPeriod", payPeriod);
                StartActivity(paymentSummary);
            }
            else if (navigationName == ObveLia.NetPayMobile.Core.BusinessLayer.Constants.NavigationConstants.EditDcDate)
            {
                Intent editDcDate = new Intent(this, typeof(ObveLia.NetPayMobile.AndroidApp.Activities.PayGroups.DcDate.EditDcDateActivity));
                editDcDate.PutExtra("PayGroupModelData", SimpleJson.SerializeObject(parameter));
                this.StartActivity(editDcDate);
            }
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            progress.SetMessage("Loading...");
            ViewModel.PropertyChanged += HandleViewModelPropertyChanged;
        }

        void HandleViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A PayGroupsQuery change runs the pay groups script and then the roles script, in
            // that order, through "javascript:" URLs.
            if (e.PropertyName == ViewModel.GetPropertyName(() => ViewModel.PayGroupsQuery))
            {
                webView.LoadUrl(string.Format("javascript:{0}", ViewModel.PayGroupsQuery));
                webView.LoadUrl(string.Format("javascript:{0}", ViewModel.LoadRolesQuery));
            }
            else if (e.PropertyName == ViewModel.GetPropertyName(() => ViewModel.Last5PaymentsQuery))
            {
                webView.LoadUrl(string.Format("javascript:{0}", ViewModel.Last5PaymentsQuery));
            }
        }

        protected override void OnResume()
        {
            base.OnResume();

            this.GARegisterScreenHit(Title);
        }

        /// <summary>
        /// Back closes an open left drawer. Otherwise it goes to the login page, not to the
        /// previous screen.
        /// </summary>
        public override void OnBackPressed()
        {
            if (drawer.IsDrawerOpen((int)GravityFlags.Left))
            {
                drawer.CloseDrawers();
            }
            else
            {
                NavigateToLoginPage();
            }
        }
    }

    class HybridWebViewClient : WebViewClient
    {
        private PayGroupsViewModel viewModel;

        public HybridWebViewClient(PayGroupsViewModel viewModel)
        {
            this.viewModel = viewModel;
        }

        /// <summary>
        /// Always returns true, so the WebView never navigates on its own. Every URL the page
        /// requests is handed to the view model instead.
        /// </summary>
        public override bool ShouldOverrideUrlLoading(WebView webView, string url)
        {
            viewModel.JavaScriptUrlLoadOverride(url);

            return true;
        }
    }
    /// <summary>
    /// Keeps touch moves at the Y where the finger went down. For example, a down at y=120 followed
    /// by a move to (50, 300) is rewritten to (50, 120) before the WebView sees it.
    /// </summary>
    public class MyTouchListener : Activity, Android.Views.View.IOnTouchListener
    {
        private float y;
        public bool OnTouch(View v, MotionEvent e)
        {
            if (e.Action == MotionEventActions.Down)
            {
                y = e.GetY();
            }
            if (e.Action == MotionEventActions.Move)
            {
                e.SetLocation(e.GetX(), y);
            }
            return false;
        }
    }
}

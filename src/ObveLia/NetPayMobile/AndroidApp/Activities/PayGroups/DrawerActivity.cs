/*
 * Base class for screens with a side drawer that the action bar's home button opens and closes.
 * The subclass must assign drawer while base.OnCreate runs. If drawer is still null afterwards,
 * OnCreate returns early and no toggle is made, so OnOptionsItemSelected passes every item to the
 * base. Otherwise a DrawerEventsToggle listens to the drawer. Each open or close invalidates the
 * options menu, so the menu is rebuilt for the new drawer state.
 */
using Android.App;
using Android.OS;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Views;
using ObveLia.NetPayMobile.AndroidApp.Activities.Base;

namespace ObveLia.NetPayMobile.AndroidApp.Activities.PayGroups
{
    /// <summary>
    /// A screen with a side drawer: subclasses set drawer before this OnCreate ends (in
    /// OnViewModelSet); the action-bar home button then opens and closes it.
    /// </summary>
    public abstract class DrawerActivity : BaseMvxActionBarActivity
    {
        protected DrawerLayout drawer;
        private DrawerEventsToggle drawerToggle;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // This check must come after base.OnCreate, because that is where subclasses fill
            // drawer. A screen without a drawer keeps the plain action bar and no home button.
            if (drawer == null)
            {
                return;
            }

            drawerToggle = new DrawerEventsToggle(this, drawer, Resource.String.settings, Resource.String.close);
            drawerToggle.DrawerOpened += (s, e) => InvalidateOptionsMenu();
            drawerToggle.DrawerClosed += (s, e) => InvalidateOptionsMenu();
            drawer.SetDrawerListener(drawerToggle);

            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);
            // SyncState runs after the home button is enabled, so the indicator starts out
            // matching whether the drawer is open or closed.
            drawerToggle.SyncState();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The toggle returns true for the home button tap and moves the drawer itself. Any
            // other item, or any item when there is no drawer, goes to the base.
            if (drawerToggle != null && drawerToggle.OnOptionsItemSelected(item))
            {
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Drawer toggle that reports the drawer's changes as events.
        /// </summary>
        class DrawerEventsToggle : ActionBarDrawerToggle
        {
            public event ActionBarDrawerChangedEventHandler DrawerOpened;
            public event ActionBarDrawerChangedEventHandler DrawerClosed;

            public DrawerEventsToggle(Activity activity, DrawerLayout drawerLayout, int openDrawerContentDescRes, int closeDrawerContentDescRes)
                : base(activity, drawerLayout, openDrawerContentDescRes, closeDrawerContentDescRes)
            {
            }

            public override void OnDrawerOpened(View drawerView)
            {
                base.OnDrawerOpened(drawerView);
                // The base call comes first, so the toggle has finished its own handling before
                // subscribers run. With no subscriber, the ?. skips raising the event.
                DrawerOpened?.Invoke(this, new ActionBarDrawerEventArgs { DrawerView = drawerView });
            }

            public override void OnDrawerClosed(View drawerView)
            {
                base.OnDrawerClosed(drawerView);
                DrawerClosed?.Invoke(this, new ActionBarDrawerEventArgs { DrawerView = drawerView });
            }
        }
    }
}

/*
 * Declares the callback signature for action bar drawer change events.
 */
namespace ObveLia.NetPayMobile.AndroidApp.Activities.PayGroups
{
    public delegate void ActionBarDrawerChangedEventHandler(object s, ActionBarDrawerEventArgs e);
}

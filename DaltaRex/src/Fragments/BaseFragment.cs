/*
 * Serves as the base for the app's fragments hosted in MainActivity. It caches that activity and
 * its preference object when the view is created, and forwards dialog, snackbar, loading,
 * back-navigation and title calls to it. Subclasses opt into pull-to-refresh by calling
 * InitRefresh and overriding Refresh, and into a search menu by setting UseSearchMenu. Both paths
 * end in Refresh. Every forwarding helper dereferences MyActivity, so it works only after
 * OnCreateView has run inside a MainActivity.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using System.Threading.Tasks;
using Android.Support.V4.View;

namespace DaltaRex.Fragments
{
	public class BaseFragment : Android.Support.V4.App.Fragment 
	{		
		/// <summary>
		/// Stays null if the hosting activity is not a MainActivity, in which case every helper
		/// below would throw.
		/// </summary>
		protected MainActivity MyActivity ;
		protected ECPreference _preference ;

		protected int currentPage = 1;
		protected int pageSize = 20;

		protected Android.Support.V4.Widget.SwipeRefreshLayout Refresher;
		protected Boolean isRefreshable = false;
		protected Boolean isRefreshing = false;
        protected int refreshingInterval = 30;
		/// <summary>
		/// Starts at construction time, so a swipe within 10 seconds of the fragment being created
		/// is ignored by the throttle in InitRefresh.
		/// </summary>
		protected DateTime lastRefreshTime=DateTime.Now;

		/// <summary>
		/// Set by a search submit and cleared when the search view detaches, so a subclass's
		/// Refresh can filter by it.
		/// </summary>
		protected String searchQuery = String.Empty;
		protected Android.Support.V7.Widget.SearchView _searchView;
        protected bool UseSearchMenu=false;


        /// <summary>
        /// Subclasses call this first so that MyActivity and _preference are ready before they use
        /// them.
        /// </summary>
        public override Android.Views.View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            MyActivity = this.Activity as MainActivity;
            if (MyActivity != null)
            {
                _preference = MyActivity._preference;
            }
            return base.OnCreateView (inflater, container, savedInstanceState);
        }
        
		/// <summary>
		/// Acts only when the value actually changes. A menu rebuild is requested only while the
		/// fragment is added and not hidden.
		/// </summary>
		public void SetHasOptionsMenu(Boolean hasMenu){
			if (this.HasOptionsMenu != hasMenu){
				this.HasOptionsMenu = hasMenu;
				if (this.IsAdded && !this.IsHidden){
					this.Activity.SupportInvalidateOptionsMenu();
				}
			}
		}

		/// <summary>
		/// Wires the refresher only once, and later calls return true without touching it. Returns
		/// false if setup throws, for example when refresherId is not found in view, so the lookup
		/// yields null and the next call fails.
		/// </summary>
		protected Boolean InitRefresh(Android.Views.View view, int refresherId)
		{
			if (Refresher==null) {
				try {
					isRefreshable = true;

					Refresher = view.FindViewById<Android.Support.V4.Widget.SwipeRefreshLayout> (refresherId);
					Refresher.SetColorSchemeResources (Resource.Color.SelmeVikBlue, Resource.Color.SelmeVikDark, Resource.Color.SelmeVik_Red, Resource.Color.SelmeVik_LightBlue);

					// The handler is async, so Refresh runs without blocking the swipe gesture,
					// and the flags below guard against overlapping runs.
					Refresher.Refresh += async(object sender, EventArgs e) => {
							try {
								// Runs Refresh only when none is in progress and more than 10
								// seconds have passed since the last start. For example, with a
								// start at t=0 s, a swipe at t=8 s is skipped, while one at t=11 s
								// refreshes.
								if ((!isRefreshing) && (lastRefreshTime).AddSeconds(10)<DateTime.Now) {
									// The timestamp is taken before awaiting, so the 10-second
									// window counts from when a refresh starts, not when it ends.
									lastRefreshTime=DateTime.Now;
									isRefreshing = true;
									try {
										await Refresh();
									} finally {
										isRefreshing = false;
									}
							    }
							} finally {
								// Stops the spinner whether the refresh ran, was skipped or threw.
								Refresher.Refreshing = false;
							}
						};
				} catch (Exception ex) {
					ECExceptionManager.ECPrintException (ex, this.Context);
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Does nothing and completes immediately by default; subclasses override it to reload
		/// their data.
		/// </summary>
		public virtual Task Refresh ()
		{
			return Task.FromResult ( 0);
		}     
        
		public override void OnCreateOptionsMenu (IMenu menu, MenuInflater inflater)
		{			
			// Without UseSearchMenu the menu is left for the subclass and passed on unchanged.
			if(UseSearchMenu){
				// Clearing before inflating prevents duplicate items each time the menu is
				// recreated.
				menu.Clear ();
				inflater.Inflate(Resource.Menu.menu_general, menu);

				IMenuItem itemSearch =  menu.FindItem(Resource.Id.search_general);
				View itemSearchView = MenuItemCompat.GetActionView (itemSearch);
				// GetActionView returns a generic Java view, so JavaCast is needed to reach the
				// support SearchView's members.
				_searchView = itemSearchView.JavaCast<Android.Support.V7.Widget.SearchView>();
                _searchView.QueryHint = MyActivity.GetText (Resource.String.action_search);

				_searchView.QueryTextSubmit += (s, e) => 
				{
					searchQuery = e.Query;
					// A blank query such as "   " is stored but does not trigger Refresh. Refresh
					// is not awaited here, and setting Handled stops the default submit handling.
					if(!String.IsNullOrEmpty (searchQuery.Trim ()))
						Refresh ();
					e.Handled = true;
				};

				// When the search view leaves the window, a non-blank query is cleared and Refresh
				// reloads the unfiltered data. An already blank query causes no reload.
				_searchView.ViewDetachedFromWindow += (sender, e) => {
						if(!String.IsNullOrEmpty (searchQuery.Trim ()))
						{
							searchQuery = String.Empty;
							Refresh ();
						}
					};
			} 
			base.OnCreateOptionsMenu (menu, inflater);
		}


        #region "Dialogs"
        public void ShowMessage(string title, string message)
        {
            MyActivity.ShowMessage(title, message);
        }

        public void ShowMessage(int title, int message)
        {
            MyActivity.ShowMessage(title, message);
        }

        public void ShowMessage(int? title, int message, int? yesText, EventHandler<DialogClickEventArgs> evYes)
        {
            MyActivity.ShowMessage(title, message, yesText, evYes );
        }

        public void ShowMessage(int title, string[] items, EventHandler<DialogClickEventArgs> itemClick)
        {
            MyActivity.ShowMessage(title, items, itemClick);
        }

        public void ShowMessage(int title, int? yesTxt, EventHandler<DialogClickEventArgs> evYes, int? noText, EventHandler<DialogClickEventArgs> evNo, Android.Views.View view)
        {
            MyActivity.ShowMessage(title, yesTxt, evYes, noText, evNo, view);
        }

        /// <summary>
        /// A dialog with editView under the title; OK runs callBack, Cancel only closes it.
        /// </summary>
        public void ShowMessage(int title, Android.Views.View editView, EventHandler<DialogClickEventArgs> callBack)
        {
            // Null button texts leave the button labels to MainActivity's ShowMessage; the view is
            // shown inside the dialog.
            MyActivity.ShowMessage(title, null, callBack, null, null, editView);
        }

        public void ShowMessage(int? title, int message, int? yesText, EventHandler<DialogClickEventArgs> evYes, int? noText, EventHandler<DialogClickEventArgs> evNo)
        {
            MyActivity.ShowMessage(title, message, yesText, evYes, noText, evNo);
        }

        public void ShowMessage(string title, string message, string yesText, EventHandler<DialogClickEventArgs> evYes, string noText, EventHandler<DialogClickEventArgs> evNo)
        {
            MyActivity.ShowMessage(title, message, yesText, evYes, noText, evNo, null, null, null);
        }

        public void ShowMessageSnackbar(int message)
        {
            MyActivity.ShowMessageSnackbar (message);
        }

        public void ShowMessageSnackbar(string message)
        {
            MyActivity.ShowMessageSnackbar (message);
        }

        public void ShowMessageSnackbar(int message, int? undoText, Action<View> action)
        {
            MyActivity.ShowMessageSnackbar (message, undoText, action);
        }

        public void ShowMessageSnackbar(string message, string undoText, Action<View> action)
        {
            MyActivity.ShowMessageSnackbar(message, undoText, action, null, -5);
        }       
        #endregion


		/// <summary>
		/// Every data-loading path in the subclasses pairs a true call with a false call in a
		/// finally block.
		/// </summary>
		public void ShowLoading (bool is_loading)
		{
			MyActivity.ShowLoading (is_loading);
		}

		public void HideKeyBoard ()
		{			
			MyActivity.HideKeyBoard ();
		}

		public void AddFragmentToGoBack(System.Type fragment)
		{
			MyActivity.AddFragmentToGoBack (fragment);
		}

		public void AddFragmentToGoBack(Android.Support.V4.App.Fragment fragment)
		{
			MyActivity.AddFragmentToGoBack (fragment);
		}

		/// <summary>
		/// Requires the activity to have a support action bar; the same holds for the string
		/// overload below.
		/// </summary>
		public void SetTitle(int title)
		{
			MyActivity.SupportActionBar.SetTitle (title);
		}

		public void SetTitle(String title)
		{
			MyActivity.SupportActionBar.Title = title;
		}
	}
}

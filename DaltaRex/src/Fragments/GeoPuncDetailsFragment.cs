/*
 * Shows one employee's geo punches on a Google map, one period at a time. Each resume or menu step
 * runs UpdateMap, which clears the map, fetches data for _employeeID and the period offset
 * currentPos, sets the title from the result and asks the map fragment for the map. OnMapReady
 * then draws one marker per punch position and centres on the first one. _employeeID has to be set
 * before the fragment is shown, and _geoPunch and map are shared between these steps.
 */
using Android.Gms.Maps;
using Android.Views;
using PelriTra;
using System;
using System.Threading.Tasks;
using Android.Gms.Maps.Model;
using Selmevik.WebClient;

namespace DaltaRex.Fragments
{
    public class GeoPuncDetailsFragment : BaseFragment, IOnMapReadyCallback
    {
        SupportMapFragment fragment;
        public string _employeeID { get; set; }

        GoogleMap map;

        public GeoPunchVM _geoPunch { get; set; }

        /// <summary>
        /// Period offset sent to the server. ShowNextWeek stops at 0 and ShowPreviousWeek subtracts
        /// one, so the value is 0 or negative.
        /// </summary>
        int currentPos = 0;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {

            base.OnCreateView(inflater, container, savedInstanceState);
            SetHasOptionsMenu(true);
            AddFragmentToGoBack(typeof(GeoPuncUsersFragment));

            // Creating the View
            View view = inflater.Inflate(Resource.Layout.fragment_geo_punc_users_details, null);

            return view;
        }

        public override void OnActivityCreated(Android.OS.Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            Android.Support.V4.App.FragmentManager smf = this.ChildFragmentManager;
            // If no map fragment is found under this id, fragment stays null and UpdateMap never
            // requests the map, so nothing is drawn.
            fragment = (SupportMapFragment)smf.FindFragmentById(Resource.Id.FragmentMap);
        }

        public void OnMapReady(GoogleMap googleMap)
        {
            map = googleMap;

            if (map == null) return;

            if (_geoPunch == null || _geoPunch.PunchPositions == null || _geoPunch.PunchPositions.Count == 0) return;

            foreach (PunchPositionsVM item in _geoPunch.PunchPositions)
            {
                var markerOptions = new MarkerOptions();
                string text = string.Empty;
                // The snippet is the address followed by each punch time on its own line. An
                // address A with times t1 and t2 gives A, then t1, then t2, each ending in a line
                // break.
                foreach (var s in item.DateTime)
                {
                    text = text + s + "\n";
                }

                string tmpAddress = string.Format("{0}\n{1}", item.Address, text);

                markerOptions.SetTitle(_geoPunch.Name);
                markerOptions.SetSnippet(tmpAddress);
                markerOptions.SetPosition(new LatLng((double)item.Latitude.Value, (double)item.Longitude.Value));
                map.AddMarker(markerOptions);
            }

            // Execution only gets here with at least one position, so the first one is always
            // present; the camera centres on it at zoom level 10.
            var first = _geoPunch.PunchPositions[0];

            map.AnimateCamera(CameraUpdateFactory.NewLatLngZoom(new LatLng((double)first.Latitude.Value, (double)first.Longitude.Value), 10));
            map.SetInfoWindowAdapter(new MyCustomMarkerPopupAdapter(MyActivity));
        }

        #region OptionsMenus
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            menu.Clear();
            inflater.Inflate(Resource.Menu.menu_geo_punc_details, menu);
            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.action_geo_punch_user_next:
                    this.ShowNextWeek();
                    break;
                case Resource.Id.action_geo_punch_user_back:
                    this.ShowPreviousWeek();
                    break;
                default:
                    break;
            }
            return base.OnOptionsItemSelected(item);
        }

        private void ShowNextWeek()
        {
            // Period 0 is the newest one reachable. From -2 a step gives -1; from 0 nothing
            // happens and the map is not reloaded.
            if (currentPos >= 0) return;
            currentPos++;

            this.MyActivity.RunOnUiThread(async () =>
           {
               await this.UpdateMap();
           });
        }

        private void ShowPreviousWeek()
        {
            currentPos--;

            this.MyActivity.RunOnUiThread(async () =>
            {
                await this.UpdateMap();
            });
        }
        #endregion

        public override async void OnResume()
        {
            base.OnResume();
            await UpdateMap();
        }



        private async Task UpdateMap()
        {
            if (map != null)
            {
                var camerapos = map.CameraPosition;
                var cameraTarget = camerapos.Target;

                // The map zooms out and drops all markers before the load, so the old period's
                // markers are gone even if the load then fails.
                map.AnimateCamera(CameraUpdateFactory.NewLatLngZoom(cameraTarget, 0));
                map.Clear();

            }

            _geoPunch = await GetGeoPunchList();
            // The fragment may have been detached during the await. A null result from a failed
            // load also leaves the map empty.
            if (!IsAdded || _geoPunch == null || MyActivity == null)
            {
                return;
            }

            MyActivity.SupportActionBar.Title = _geoPunch.DatePeriod;

            if (fragment != null)
            {
                // The callback goes to OnMapReady, which draws the markers of the _geoPunch just
                // loaded.
                fragment.GetMapAsync(this);
            }
        }

        private async Task<GeoPunchVM> GetGeoPunchList()
        {
            try
            {
                var filter = new GeopunchFilter()
                {
                    UserID = _employeeID,
                    Period = currentPos
                };

                return await MelroRia.Client.GetGeoPunchListAsync(filter);
            }
            catch (Exception ex)
            {
                // A failed request is reported and turned into null, which UpdateMap treats as
                // nothing to show.
                ECExceptionManager.ECPrintException(ex, Context);
            }

            return null;
        }
    }
}

/*
 * Lists the user's teams from the local database and opens a team's details when one is tapped.
 * OnActivityCreated makes the search box open AddTeamActivity. Each OnResume rebuilds the row
 * items from the stored groups, binds a new TeamsFragmentAdapter and resubscribes the click
 * handler. Row positions index into dbTeamsList, which is built in the same order as the rows.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;

namespace DalveTia
{
    public class TeamsFragment : Fragment
    {
        ListView listView;
        List<TeamsTableItem> teamsList;
        /// <summary>
        /// Kept after OnResume so OnListItemClick can read a tapped group's fields by position.
        /// </summary>
        List<DbMiniGroup> dbTeamsList;

        public TeamsFragment()
        {
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
            Android.OS.Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.TeamsFragment, container, false);
        }

        public override void OnActivityCreated(Android.OS.Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            EditText txtSearch = View.FindViewById<EditText>(Resource.Id.searchText);
            txtSearch.Touch += (object sender, View.TouchEventArgs e) =>
            {
                if (e.Event.Action == MotionEventActions.Up)
                {
                    Intent intent = new Intent(this.Activity, typeof(AddTeamActivity));
                    StartActivity(intent);
                }
            };
        }

        public override void OnResume()
        {
            base.OnResume();

            // Everything is rebuilt on each resume, so changes stored in the database since the
            // last resume are shown when the fragment resumes.
            listView = View.FindViewById<ListView>(Resource.Id.teamsListView);

            teamsList = new List<TeamsTableItem>();
            dbTeamsList = new List<DbMiniGroup>();
            dbTeamsList = DatabaseHelper.GetTeams();

            // A null result leaves teamsList empty, which gives an empty list with no rows to tap.
            if (dbTeamsList != null)
            {
                foreach (var group in dbTeamsList)
                {
                    // Each stored group passes through Converter.ToServiceContract, and the row
                    // takes its name, member count, thumbnail and goal types from the result.
                    var groupToConvert = Converter.ToServiceContract(group);
                    teamsList.Add(new TeamsTableItem
                    {
                        Heading = groupToConvert.Name,
                        Members = groupToConvert.MembersCount,
                        ImageResource = groupToConvert.GroupPicThumbnail,
                        GoalTypes = groupToConvert.GoalTypes
                    });
                }
            }

            listView.Adapter = new TeamsFragmentAdapter(this.Activity, teamsList);

            // Removing the handler before adding it keeps a single subscription even though
            // OnResume runs many times.
            listView.ItemClick -= OnListItemClick;
            listView.ItemClick += OnListItemClick;
        }

        private void OnListItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            Intent intent = new Intent(this.Activity, typeof(TeamDetailsActivity));
            intent.PutExtra("groupId", dbTeamsList[e.Position].GroupId);
            intent.PutExtra("isMsgBoardLocked", dbTeamsList[e.Position].IsMsgBoardLocked);
            intent.PutExtra("adminId", dbTeamsList[e.Position].AdminId);
            intent.PutExtra("groupName", dbTeamsList[e.Position].Name);
            // The membership status extra is always Public, whatever the group.
            intent.PutExtra("usersStatus", (int)DBEnums.MembershipStatus.Public);

            StartActivity(intent);

            GoogleAnalyticsHelper.SendUXClickEvent(this.Activity, "TeamsOnListItemClick");
        }
    }

    /// <summary>
    /// Holds the display data for one team row in the teams list.
    /// </summary>
    public class TeamsTableItem
    {
        public TeamsTableItem()
        {
        }

        public TeamsTableItem(string heading)
        {
            this.Heading = heading;
        }

        public string Heading { get; set; }
        public string ImageResource { get; set; }
        public int Members { get; set; }
        public List<byte> GoalTypes { get; set; }
    }
}

// Stand-in for Android.App.Activity's views and options menu (Xamarin.Android): the content view lives in the
// activity's Window; the host opens the options menu and presses its items.
using Android.Views;

namespace Android.App
{
	public partial class Activity
	{
		Window window;
		OptionsMenu optionsMenu;

		public Window Window => window ??= new Window(this);

		public virtual void SetContentView(int layoutResID) => Window.SetContentView(layoutResID);

		public virtual void SetContentView(View view) => Window.SetContentView(view);

		public View FindViewById(int id) => Window.FindViewById(id);

		public T FindViewById<T>(int id) where T : View => Window.FindViewById<T>(id);

		public LayoutInflater LayoutInflater => LayoutInflater.From(this);

		public MenuInflater MenuInflater => new MenuInflater(this);

		public virtual bool OnCreateOptionsMenu(IMenu menu) => true;

		public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;

		public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

		public virtual void InvalidateOptionsMenu() => optionsMenu = null;

		/// <summary>Host-facing: the options menu (made through OnCreateOptionsMenu and OnPrepareOptionsMenu when first asked
		/// for, or after InvalidateOptionsMenu); null when the activity shows none.</summary>
		public OptionsMenu OptionsMenu
		{
			get {
				if (optionsMenu == null) {
					var menu = new OptionsMenu();
					if (OnCreateOptionsMenu(menu) && OnPrepareOptionsMenu(menu))
						optionsMenu = menu;
				}
				return optionsMenu;
			}
		}

		/// <summary>Host-facing: presses the options menu item (or action bar button) with this id: OnOptionsItemSelected.</summary>
		public bool PerformOptionsItem(int itemId)
		{
			var item = OptionsMenu?.FindItem(itemId) ?? new OptionsMenuItem(itemId, "");
			return OnOptionsItemSelected(item);
		}
	}
}

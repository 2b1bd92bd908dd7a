/*
 * Event handler signature taking a sender object and ActionBarDrawerEventArgs.
 */
namespace DalveTia
{
	public delegate void ActionBarDrawerChangedEventHandler (object s, ActionBarDrawerEventArgs e);
}

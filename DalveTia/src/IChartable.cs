namespace DalveTia
{ 
	/// <summary>
	/// All the fragments, which update graph value and text should implement this interface.
	/// </summary>
	public interface IChartable
	{
		/// <summary>
		/// All the activities which composes to show a chart for a particular fragment ... 
		/// can also have their method.
		/// </summary>
		void SetValues();
	}
}

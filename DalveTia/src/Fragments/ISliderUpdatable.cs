/*
 * Contract for types that accept a new current value as a double.
 */
namespace DalveTia.Fragments
{
	interface ISliderUpdatable
	{
		void SetCurrentValue(double value);
	}
}

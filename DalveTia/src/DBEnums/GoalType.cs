using SQLite;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DBEnums
{
	///<summary>
	///Goal measurement map
	///</summary> 
	public enum GoalType : byte
	{

		///<summary>
		///the need to indulging in physical exertion to burn calorie 
		///</summary> 
		CalorieBurn = 1,

		///<summary>
		///the desire to consume the right quality of water everyday
		///</summary> 
		Hydration = 2,

		///<summary>
		///the need to attain the optimum sleep(unit:hour)
		///</summary>
		Sleep = 3,

		///<summary>
		///the optimum pedometer walk everyday
		///</summary> 
		Steps = 4,

		///<summary>
		///the want of attaining particular weight according to the age, height, ratio of fat and so on 
		///</summary> 
		Weight = 5,

		///<summary>
		///The need to rate how active the person is according to pedometer
		///</summary> 
		Activity = 6,

		///<summary>
		///Total nutrition grain intake per day.
		///</summary> 
		NutritionGrain = 7,

		///<summary>
		///Total nutrition fruit intake per day.
		///</summary> 
		NutritionFruit = 8,

		///<summary>
		///Total nutrition dairy intake per day.
		///</summary> 
		NutritionDairy = 9,

		///<summary>
		///Total nutrition vegetable intake per day.
		///</summary> 
		NutritionVegetable = 10,

		///<summary>
		///Total nutrition protein intake per day.
		///</summary> 
		NutritionProtein = 11
	};
}

/*
 * Data holder for one interval's steps, calories, sleep and battery values between Start and End;
 * the constructor sets IsStart and IsEnd to false.
 */
using System;

namespace DalveTia
{
	public class EpochData
	{
		public EpochData ()
		{
			IsEnd = false;
			IsStart = false;
		}

		public int Steps { get; set; }
		public int Calories { get; set; }
		public int Sleep { get; set; }
		public int Battery { get; set; }
		public DateTime Start { get; set; }
		public DateTime End { get; set; }
		public string Identifier { get; set; }
		public bool IsEnd { get; set; }
		public bool IsStart { get; set; }
	}
}

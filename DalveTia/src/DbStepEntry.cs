/*
 * Holds one stored step count with its date and an integer identifier.
 */
using System;

namespace DalveTia
{
	public class DbStepEntry
	{
		public DbStepEntry ()
		{
		}
		public int StepEntryId { get; set; }
		public long Steps { get; set; }
		public DateTime Date { get; set; }
	}
}

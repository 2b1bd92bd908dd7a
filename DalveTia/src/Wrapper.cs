/*
 * Plain holder that pairs a decimal value with a date string and a count.
 */
namespace DalveTia
{
	public class Wrapper
	{
		public Wrapper ()
		{
		}
		
		public decimal Value {get; set;}
		
		public string Date {get; set;}
		
		public int Count {get; set;}
	}
}

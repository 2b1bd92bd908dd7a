// Stand-in for java.util.UUID (Java.Util.UUID of Xamarin.Android): a 128-bit identifier, compared by value.
using System;

namespace Java.Util
{
	public sealed partial class UUID : Java.Lang.Object
	{
		private readonly Guid value;

		private UUID(Guid value)
		{
			this.value = value;
		}

		public static UUID FromString(string name)
		{
			return new UUID(Guid.Parse(name));
		}

		public override bool Equals(Java.Lang.Object obj)
		{
			return obj is UUID other && other.value == value;
		}

		public override int GetHashCode()
		{
			return value.GetHashCode();
		}

		public override string ToString()
		{
			return value.ToString("D");
		}
	}
}

// Stand-in for Android.Resource (Xamarin.Android): the framework resource ids the app names (android.R values).
namespace Android
{
	public sealed partial class Resource
	{
		public sealed partial class Color
		{
			public const int White = 0x0106000b;
			public const int Black = 0x0106000c;
		}

		public sealed partial class Drawable
		{
			public const int IcDialogAlert = 0x01080027;
			public const int IcDialogInfo = 0x01080028;
			public const int IcMenuInfoDetails = 0x0108004d;
		}

		public sealed partial class Id
		{
			public const int Text1 = 0x01020014;
			public const int Text2 = 0x01020015;
		}

		public sealed partial class Layout
		{
			public const int SimpleListItem2 = 0x01090004;
			public const int SimpleSpinnerItem = 0x01090008;
			public const int SimpleSpinnerDropDownItem = 0x01090009;
		}
	}
}

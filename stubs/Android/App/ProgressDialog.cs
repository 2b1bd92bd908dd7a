// Stand-in for Android.App.ProgressDialog (Xamarin.Android): a message with a spinner or a bar.
namespace Android.App
{
	public partial class ProgressDialog : AlertDialog
	{
		public ProgressDialog (Android.Content.Context context) : base (context)
		{
		}

		public ProgressDialogStyle Style { get; private set; }
		public int Progress { get; set; }
		public int Max { get; set; } = 100;
		public string ProgressNumberFormat { get; private set; } = "%1d/%2d";

		public void SetProgressStyle (ProgressDialogStyle style) => Style = style;

		public void SetProgressNumberFormat (string format) => ProgressNumberFormat = format;
	}
}

// Stand-in for Android.Views.Animations (Xamarin.Android): an animation runs to its end after its duration on the
// UI thread (its transformation applied once, at the end); no frames in between; an endless one never ends.
using System;
using System.Globalization;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;

namespace Android.Views.Animations
{
	public abstract partial class Animation : Java.Lang.Object
	{
		public const int Infinite = -1;
		int run;

		public long Duration { get; set; }
		public int RepeatCount { get; set; }
		public long StartOffset { get; set; }

		public event EventHandler<AnimationEndEventArgs> AnimationEnd;

		/// <summary>Runs only when the animation is given to a view (View.StartAnimation).</summary>
		public void Start()
		{
		}

		public void Cancel()
		{
			run++;
		}

		public virtual bool WillChangeBounds() => true;

		protected virtual void ApplyTransformation(float interpolatedTime, Transformation t)
		{
		}

		internal void RunOn(View view)
		{
			int thisRun = ++run;
			if (RepeatCount == Infinite)
				return;
			new Handler(Looper.MainLooper).PostDelayed(() => {
				if (thisRun != run)
					return;
				ApplyTransformation(1f, new Transformation());
				if (view.Animation == this)
					view.Animation = null;
				AnimationEnd?.Invoke(this, new AnimationEndEventArgs(this));
			}, StartOffset + Duration * (RepeatCount + 1));
		}

		public partial class AnimationEndEventArgs : EventArgs
		{
			public AnimationEndEventArgs(Animation animation) => Animation = animation;
			public Animation Animation { get; }
		}	}

	public partial class Transformation : Java.Lang.Object
	{
	}

	/// <summary>An animation read from an anim resource (rotate, alpha, scale, translate or set), named by its element.</summary>
	public partial class XmlAnimation : Animation
	{
		internal XmlAnimation(string kind)
		{
			Kind = kind;
		}

		public string Kind { get; }
	}

	public partial class AnimationUtils : Java.Lang.Object
	{
		public static Animation LoadAnimation(Context context, int id)
		{
			var root = AppResources.Xml(id).Root;
			var animation = new XmlAnimation(root.Name.LocalName);
			foreach (var element in root.DescendantsAndSelf()) {
				animation.Duration = Math.Max(animation.Duration, Number(element, "duration"));
				animation.StartOffset = Math.Max(animation.StartOffset, Number(element, "startOffset"));
				var repeat = (string)element.Attribute(XName.Get("repeatCount", LayoutInflater.AndroidNs));
				if (repeat == "infinite" || Number(element, "repeatCount") < 0)
					animation.RepeatCount = Animation.Infinite;
				else if (animation.RepeatCount != Animation.Infinite)
					animation.RepeatCount = Math.Max(animation.RepeatCount, (int)Number(element, "repeatCount"));
			}
			return animation;
		}

		static long Number(XElement element, string name)
		{
			var value = (string)element.Attribute(XName.Get(name, LayoutInflater.AndroidNs));
			value = value == null ? null : AppResources.Resolve(value);
			return long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out long n) ? n : 0;
		}
	}
}

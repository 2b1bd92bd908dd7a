/*
 * Turns a horizontal scroll view into a drag slider. A touch that starts inside the left gap and
 * moves right sets a value from how far it travelled, shows it in TextViewToChange, and on release
 * hands it to RootFragment. The flags choose the value: IsWeight gives a whole weight within a
 * range around today's stored weight, IsHydration gives a fluid amount, and any other case gives a
 * half-step portion passed through ISliderUpdatable. SetVariables must run after the flags are set
 * and before touches arrive, because it fixes the unit, the gap and the screen width.
 */
using System;

using Android.Content;
using Android.Util;
using Android.Widget;
using Android.Views;
using Android.App;
using Android.OS;
using DalveTia.Fragments;

namespace DalveTia
{
	public class MyHorizontalScrollView : HorizontalScrollView
	{
		public MyHorizontalScrollView (Context context) : base(context) {
			Initialize ();
		}

		public MyHorizontalScrollView (Context context, IAttributeSet attrs) : base(context, attrs) {
			Initialize ();
		}

		public MyHorizontalScrollView (Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) {
			Initialize ();
		}

		/// <summary>
		/// Receives the live text of the dragged value. It is cleared when a weight drag falls back
		/// inside the left gap.
		/// </summary>
		public TextView TextViewToChange { get; set; }

		/// <summary>
		/// Cast to ListFragmentWght or ListFragmentHydration in those modes and tested against
		/// ISliderUpdatable otherwise, so its type must match the flag that is set.
		/// </summary>
		public Android.App.Fragment RootFragment {get;set;}

		public int Counter {
			get;
			set;
		}

		public bool IsWeight {
			get;
			set;
		}

		public bool IsHydration {
			get;
			set;
		}

		public bool IsGrain {
			get;
			set;
		}

		public bool IsFruit {
			get;
			set;
		}

		public bool IsDairy {
			get;
			set;
		}

		public bool IsVeggy {
			get;
			set;
		}

		public bool IsProtein {
			get;
			set;
		}

		/// <summary>
		/// When false, OnTouchEvent returns false after its branch, so the view does not consume
		/// the gesture and moves change no value.
		/// </summary>
		public bool IsToday {
			get;
			set;
		}

		private string unit;
		/// <summary>
		/// X of the last Down event; every drag distance is measured from it, not from the view's
		/// edge.
		/// </summary>
		private float oldX;
		/// <summary>
		/// Stays true until a Move. On release in weight and hydration mode it decides between
		/// forwarding a click and committing a value.
		/// </summary>
		private bool toClick = true;
		private float valueToAdd = 1f;
		/// <summary>
		/// Pixel width of the start zone; SetVariables replaces this default with 60 dp converted
		/// to pixels.
		/// </summary>
		private int leftGap = 120;
		private int weightRange = 20;
		private int valueStep = 24;
		private int hydrationValue;
		private double currentValue;
		private decimal currentWeight;
		private DisplayMetrics screenSize;
		private int screenWidth;
		/// <summary>
		/// Set on Down only when the touch began inside the start zone; while it is false, Move
		/// events are refused.
		/// </summary>
		private bool isActive = true;

		void Initialize () {
		}

		public bool GetIsToday () {
			return IsToday;
		}

		/// <summary>
		/// The branch follows the flags at call time. Imperial weight converts the 20-unit range
		/// with GetImperialWeightNumber and rounds it. Metric hydration scales each step by
		/// 29.5735. The slider mode ends with valueStep 10 and valueToAdd 1, so it gives half steps
		/// from 0 to 5.
		/// </summary>
		public void SetVariables() {
			unit = UserDefaultsHelper.GetMeasurementUnit ();
			if (IsWeight) {
				if (unit == "Imperial") {
					weightRange = (int)(Math.Round(MeasurementsHelper.GetImperialWeightNumber(20), 0));
				} else {
					weightRange = 20;
				}
			}
			else if (IsHydration) {
				if (unit == "Metric") {
					valueToAdd = 29.5735f;
				} else {
					valueToAdd = 1f;
				}	
			} else {
				valueStep = 20;
				valueToAdd = 1f;
				valueStep = 10;
			}
			leftGap = (int)ConvertDpToPixels (60);
			screenSize = Resources.DisplayMetrics;
			screenWidth = screenSize.WidthPixels; 
		}

		public override bool OnTouchEvent (MotionEvent e)
		{
			if (IsWeight) {
				// Distance dragged since Down; a positive value means rightwards.
				float currentScrollX = e.GetX () - oldX;
				if (!isActive && e.Action == MotionEventActions.Move) {
					return false;
				}
				if (e.Action == MotionEventActions.Up) {
					if (toClick) {
						((ListFragmentWght)RootFragment).ListFragmentClick (null, null);
					} else if (!toClick && IsToday) {
						// Re-reads today's latest weight so the clamp uses the same range as
						// during the move.
						currentWeight = DatabaseHelper.GetLastWeightForDate (DateTime.Now).Value;
						int minAllowedValue;
						if (unit == "Metric") {
							minAllowedValue = (int)Math.Floor(currentWeight - weightRange);
							if (minAllowedValue < 1) {
								minAllowedValue = 1;
							}
						} else {
							minAllowedValue = (int)Math.Floor(MeasurementsHelper.GetImperialWeightNumber((float)currentWeight) - weightRange);
							if (minAllowedValue < 3) {
								minAllowedValue = 3;
							}							
						}
						if (Counter < minAllowedValue) {
							Counter = minAllowedValue;
						}
						if (unit == "Metric") {
							TextViewToChange.Text = Counter.ToString () + " kg";
						} else {
							TextViewToChange.Text = Counter.ToString ()+ " lbs";
						}
						// The snap back to the right edge and the commit run after this touch is
						// processed. The new weight is saved only when the finger ended right of
						// where it went down, and toClick is rearmed here.
						this.Post(new Java.Lang.Runnable (() => {
							FullScroll(FocusSearchDirection.Right);
							if (currentScrollX > 0) {
								if (unit == "Metric") {
									((ListFragmentWght)RootFragment).SetNewWeightValue (Counter);
								} else {
									((ListFragmentWght)RootFragment).SetNewWeightValue (Counter);
								}
							}
							toClick = true;
						}));
					}
					isActive = true;
				}
				else if (e.Action == MotionEventActions.Move && IsToday && isActive) {
					currentWeight = DatabaseHelper.GetLastWeightForDate (DateTime.Now).Value;
					int minAllowedValue;
					int maxAllowedValue;
					if (unit == "Metric") {
						minAllowedValue = (int)Math.Floor(currentWeight - weightRange);
						if (minAllowedValue < 1) {
							minAllowedValue = 1;
						}
						maxAllowedValue = (int)Math.Floor(currentWeight + weightRange);
						if (maxAllowedValue > MeasurementsHelper.MAX_METRIC_WEIGHT) {
							maxAllowedValue = MeasurementsHelper.MAX_METRIC_WEIGHT;
						}
					} else {
						minAllowedValue = (int)Math.Floor(MeasurementsHelper.GetImperialWeightNumber((float)currentWeight) - weightRange);
						if (minAllowedValue < 3) {
							minAllowedValue = 3;
						}
						maxAllowedValue = (int)Math.Floor(MeasurementsHelper.GetImperialWeightNumber((float)currentWeight) + weightRange);
						if (maxAllowedValue > MeasurementsHelper.MAX_IMPERIAL_WEIGHT) {
							maxAllowedValue = MeasurementsHelper.MAX_IMPERIAL_WEIGHT;
						}
					}
					// Pixels per weight unit across the usable width. Example: width 1080 px at
					// density 3 gives leftGap 180 and 40 dp = 120 px. A range of 60..100 gives
					// floor(780 / 40) = 19. A drag of 370 px then yields floor(190 / 19) = 10, so
					// Counter is 70 and the label reads 70 kg.
					int sliderValueStep = (int)Math.Floor((screenWidth - leftGap - ConvertDpToPixels(40)) / (double)(maxAllowedValue - minAllowedValue));
					if (currentScrollX < leftGap) {
						TextViewToChange.Text = string.Empty;
						// Back inside the start zone, the label clears and Counter returns to
						// today's weight in the display unit.
						Counter = unit == "Metric" ? (int)currentWeight : (int)MeasurementsHelper.GetImperialWeightNumber((float)currentWeight);
					} else {
						uint newCounterValue = (uint)Math.Floor((double)((currentScrollX - leftGap) / sliderValueStep));
						Counter = minAllowedValue + (int)newCounterValue;
						if (Counter > maxAllowedValue) {
							Counter = maxAllowedValue;
						}
						if (Counter < minAllowedValue) {
							Counter = minAllowedValue;
						}
						if (unit == "Metric") {
							TextViewToChange.Text = Counter.ToString () + " kg";
						} else {
							TextViewToChange.Text = Counter.ToString () + " lbs";
						}
					}
					toClick = false;
				}
				else if (e.Action == MotionEventActions.Down && IsToday) {
					isActive = e.GetX() >= 0 && e.GetX() < leftGap;
					oldX = e.GetX ();
				}
			} else if (IsHydration) {
				float currentScrollX = e.GetX () - oldX;
				if (!isActive && e.Action == MotionEventActions.Move) {
					return false;
				}
				if (e.Action == MotionEventActions.Move && IsToday && isActive) {
					if (currentScrollX < leftGap) {
						hydrationValue = 0;
					} else {
						// The fraction of the usable width travelled is rounded to one of
						// valueStep (24) steps and then scaled. Example: half the width gives 12,
						// shown as 12 oz. In Metric it gives 12 × 29.5735 = 354.88, truncated to
						// 354 ml. The result is capped at 24 oz or its metric equivalent.
						hydrationValue = (int)((int)Math.Round((currentScrollX-leftGap)/(screenWidth - leftGap - ConvertDpToPixels(40))*valueStep) * valueToAdd);
						if (unit == "Imperial")
						{
							if (hydrationValue>24)
								hydrationValue = 24;
						} else {
							if (hydrationValue > MeasurementsHelper.GetMetricHydrationNumber(24))
								hydrationValue = (int)Math.Round(MeasurementsHelper.GetMetricHydrationNumber(24));
						}


						if(unit == "Metric")
						TextViewToChange.Text = hydrationValue.ToString() + " ml";
						else
						TextViewToChange.Text = hydrationValue.ToString() + " oz";
					}
					toClick = false;
				}
				else if (e.Action == MotionEventActions.Up) {
					if (toClick) {
						((ListFragmentHydration)RootFragment).ListFragmentClick (null, null);
					} else if (!toClick && IsToday) {
						// Snap-back and the rearming of toClick are deferred. The value is passed
						// on at once when the drag went right and produced a positive amount, and
						// then it is reset.
						this.Post(new Java.Lang.Runnable (() => {
							FullScroll(FocusSearchDirection.Right);
							toClick = true;
						}));
						if (currentScrollX > 0 && hydrationValue > 0) {
							((ListFragmentHydration)RootFragment).SetCurrentHydrationValue (hydrationValue);
							hydrationValue = 0;
						}
					}
					isActive = true;
				}
				else if (e.Action == MotionEventActions.Down && IsToday) {
					isActive = e.GetX() >= 0 && e.GetX() <= leftGap;
					oldX = e.GetX ();
				}
			} else {
				if (!isActive && e.Action == MotionEventActions.Move) {
					return false;
				}
				// All other modes share the move, release and down handling in AdjustSlider, and
				// IsGrain chooses ounces over cups for the label.
				AdjustSlider (e, IsGrain);
			}
			// Outside today the event is not consumed; otherwise the base view still scrolls along
			// with the drag.
			if (!IsToday) {
				return false;
			}
			return base.OnTouchEvent (e);
		}

		private void AdjustSlider (MotionEvent e, bool isGrain){
			float currentScrollX = e.GetX () - oldX;
			if (e.Action == MotionEventActions.Move && IsToday && isActive) {
				if (currentScrollX < leftGap){
					currentValue = 0;
				} else {
					// Same fraction as hydration, but over valueStep steps and halved. Example
					// with valueStep 10: 30% of the width rounds to 3, which gives 1.5 and the
					// label 1½ c. The result is capped at 5.
					currentValue = (int)Math.Round((currentScrollX-leftGap)/(screenWidth - leftGap - ConvertDpToPixels(40))*valueStep) * valueToAdd/ 2d;
					if (currentValue > 5d)
					{
						currentValue = 5d;
					}
					if (isGrain) {
						TextViewToChange.Text = GetDisplayValueToOz(currentValue);
					}else {
						TextViewToChange.Text = GetDisplayValueToC (currentValue);
					}
				}
				toClick = false;
			}
			else if (e.Action == MotionEventActions.Up) {
				this.Post(new Java.Lang.Runnable (() => {
					FullScroll(FocusSearchDirection.Right);
				}));
				// Only a positive value from a rightward drag reaches a root fragment that
				// implements ISliderUpdatable. Any other root is skipped, and the value is still
				// reset.
				if (currentScrollX > 0 && currentValue > 0) {
					ISliderUpdatable updateableFragment = RootFragment as ISliderUpdatable;
					if (updateableFragment!=null) {
						updateableFragment.SetCurrentValue(currentValue);
					}
					currentValue = 0;
				}
				isActive = true;
			}
			else if (e.Action == MotionEventActions.Down && IsToday) {
				isActive = e.GetX() >= 0 && e.GetX() <= leftGap;
				oldX = e.GetX ();
			}
		}

		private string GetDisplayValueToOz (double currentValue){
			string resultStr = string.Empty;
			// Relies on currentValue being a multiple of 0.5 from 0 to 5, so its text has a single
			// integer digit: 2.5 gives 2½ oz, 0.5 gives ½ oz and 3 gives 3 oz.
			if (currentValue.ToString().EndsWith(".5")) {
				if (currentValue.ToString().Substring(0,1).Equals("0")) {
					resultStr = "½ oz";
				}
				else
				{
					resultStr = currentValue.ToString().Substring(0,1) + "½ oz";
				}
			}
			else{
				resultStr = currentValue.ToString() + " oz";
			}
			return resultStr;
		}

		/// <summary>
		/// Same formatting as GetDisplayValueToOz, with the c suffix.
		/// </summary>
		private string GetDisplayValueToC (double currentValue){
			string resultStr = string.Empty;
			if (currentValue.ToString().EndsWith(".5")) {
				if (currentValue.ToString().Substring(0,1).Equals("0")) {
					resultStr = "½ c";
				}
				else
				{
					resultStr = currentValue.ToString().Substring(0,1) + "½ c";
				}
			}
			else{
				resultStr = currentValue.ToString() + " c";
			}
			return resultStr;
		}

		private int ConvertPixelsToDp(float pixelValue) {
			return (int)((pixelValue) / Resources.DisplayMetrics.Density);
		}

		/// <summary>
		/// The int cast truncates, so the float result is whole: 60 dp at density 2.625 is 157.5,
		/// returned as 157.
		/// </summary>
		private float ConvertDpToPixels(int dpValue) {
			return (int) (dpValue * Resources.DisplayMetrics.Density);
		}
	}
}

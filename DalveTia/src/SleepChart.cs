/*
 * Builds the geometry for a sleep chart from a list of daily measurements. Each value becomes a
 * knot spaced evenly across the width, with duplicated knots at both edges, and BezierSpline turns
 * the knots into control points for a smooth path. Along the way it derives summary strings for
 * light sleep, deep sleep and time after the alarm, counting every sample as 20 minutes. After the
 * spline is computed, all points are clamped in place to the vertical range 0 to height. The
 * constructor does all the work, and callers read the public fields afterwards; with no
 * measurements those fields stay null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalriVel;
using Android.Graphics;
using Android.Util;

namespace DalveTia
{
    public class SleepChart
    {
        /// <summary>
        /// Default level count; it also replaces the computed count whenever any value is negative.
        /// </summary>
        private static int MaxNumberOfLevelSleepChart = 6;

        /// <summary>
        /// For more than one point, segment i runs from knots[i] to knots[i + 1] with
        /// firstControlPoints[i] and secondControlPoints[i] as its handles, so both control arrays
        /// hold one entry fewer than knots.
        /// </summary>
        public PointF[] knots;
        public PointF[] firstControlPoints;
        public PointF[] secondControlPoints;

        public String StartTimeString;
        public String EndTimeString;
        public String LightSleepTimeString;
        public String DeepSleepTimeString;
        public String WakeupSleepTimeString;
        /// <summary>
        /// Number of vertical levels passed to GlobalConverter for the y mapping; stays 0 when
        /// there are no measurements.
        /// </summary>
        public int numberLevel;

        /// <summary>
        /// StartSleep and EndSleep are the outer control points, StartDeepSleep is the point where
        /// the value first drops to 50 or below, and StartAlarm is the knot of the last sample in
        /// the 20 minutes after the alarm.
        /// </summary>
        public PointF StartSleep;
        public PointF StartDeepSleep;
        public PointF StartAlarm;
        public PointF EndSleep;

        /// <summary>
        /// Only GetYCoordinate reads the padding fields, and they are set only when there is more
        /// than one measurement.
        /// </summary>
        private float width;
        private float height;
        private float paddingLeft;
        private float paddingRight;
        private float paddingBottom;
        private float paddingTop;

        /// <summary>
        /// Copies of the chart size; setPadding is the horizontal margin, 10 plus the caller's left
        /// offset, kept at both ends of the curve.
        /// </summary>
        private float setWidth;
        private float setHeight;
        private float setPadding;

        public SleepChart(List<DbDailyMeasurement> sleepMeasurements, float xMax, float yMax, DateTime selectedDate, float left)
        {
            width = xMax;
            height = yMax;
            setWidth = width;
            setHeight = height;
            setPadding = 10 + left;

            // Two or more samples give a spline; a single sample is handled in the else branch as
            // a flat line.
            if (sleepMeasurements != null && sleepMeasurements.Count > 1)
            {
                paddingLeft = 5;
                paddingBottom = 10;
                paddingTop = 10;
                paddingRight = 5;

                var numberPoints = sleepMeasurements.Count;
                // The four extra slots hold two duplicated knots at each edge.
                knots = new PointF[numberPoints + 4];

                var values = new List<float>();
                for (int i = 0; i < sleepMeasurements.Count; i++)
                {
                    values.Add(sleepMeasurements[i].Value);
                }

                int maxValueSteps = 0;
                int numberSJLevel = MaxNumberOfLevelSleepChart;
                if (values.Count > 0)
                {
                    maxValueSteps = (int)values.Max();
                }
                // The level count comes from the largest value, truncated to int; any negative
                // value, such as the -1 handled below, overrides it with the default.
                if (maxValueSteps >= 0)
                {
                    numberSJLevel = GlobalConverter.GetNumberOfLevelSleepChart(maxValueSteps);
                }
                if (values.Any(c => c < 0))
                {
                    numberSJLevel = MaxNumberOfLevelSleepChart;
                }
                numberLevel = numberSJLevel;

                if (sleepMeasurements.Count > 0)
                {
                    StartTimeString = sleepMeasurements[0].SyncTime.ToString(UserDefaultsHelper.HOUR_FORMAT_SHORT_VIEW_LOCAL);
                    EndTimeString = sleepMeasurements[sleepMeasurements.Count - 1].SyncTime.ToString(UserDefaultsHelper.HOUR_FORMAT_SHORT_VIEW_LOCAL);
                }

                StartDeepSleep = null;

                // The alarm is expected as "H:M"; without a value, or with other than two parts,
                // alarmHour stays -1 and all alarm handling below is skipped.
                var alarmTime = DatabaseHelper.GetAlarmTimeForDate(selectedDate);
                int alarmHour = -1;
                int alarmMinute = 0;
                if (!String.IsNullOrEmpty(alarmTime))
                {
                    var alarmComponents = alarmTime.Split(':');
                    if (alarmComponents.Length == 2)
                    {
                        int.TryParse(alarmComponents[0], out alarmHour);
                        int.TryParse(alarmComponents[1], out alarmMinute);
                    }
                }

                if (values != null)
                {
                    // Samples sit at the centres of equal slots: with width 300, left 0
                    // (setPadding 10) and 4 values, step is 70 and x runs 45, 115, 185, 255.
                    float step = (setWidth - 2 * setPadding) / values.Count;
                    float startX = setPadding + step / 2;

                    var x = new List<float>();
                    var y = new List<float>();

                    float value = values[0];
                    float yCoordinate = GlobalConverter.GetYSleepChartAndroid(value, numberSJLevel, (height / numberSJLevel));

                    // The first value's height is used twice at x = setPadding, so the spline
                    // starts at the left margin and leaves it flat.
                    x.Add(setPadding);
                    y.Add(yCoordinate);
                    var point = new PointF(x[0], y[0]);
                    knots[0] = point;

                    x.Add(setPadding);
                    y.Add(yCoordinate);
                    point = new PointF(x[1], y[1]);
                    knots[1] = point;

                    int deepStartIndex = 0;
                    int indexStartDeepSleep = 0;
                    // Deep sleep starts at the first sample of 50 or below; if there is none, the
                    // index stays 0.
                    for (int i = 0; i < sleepMeasurements.Count; i++)
                    {
                        var sleepType = sleepMeasurements[i].Value;
                        if (sleepType <= 50f)
                        {
                            indexStartDeepSleep = i;
                            break;
                        }
                    }

                    TimeSpan wakeupSpan = new TimeSpan(0L);

                    for (int i = 0; i < values.Count; i++)
                    {
                        value = values[i];

                        // All values of 100 or more are drawn at the same height, as 110.
                        if (value >= 100)
                        {
                            value = 110f;
                        }

                        yCoordinate = GlobalConverter.GetYSleepChartAndroid(value, numberSJLevel, height / numberSJLevel);
                        // A -1 is drawn below the chart at setHeight + 5; ShiftUpperBound later
                        // pulls it back to height.
                        if (value == -1)
                        {
                            yCoordinate = setHeight + 5;
                        }
                        y.Add(yCoordinate);
                        x.Add(startX + i * step);

                        point = new PointF(x[i + 2], y[i + 2]);
                        knots[i + 2] = point;

                        if (i == indexStartDeepSleep)
                        {
                            // At index 0 the deep-sleep marker is knots[0], the left edge knot,
                            // instead of the sample point.
                            StartDeepSleep = i == 0 ? knots[i] : point;
                            deepStartIndex = i;

                            if (i > 0)
                            {
                                // Light sleep is the time before deep sleep at 20 minutes per
                                // sample; for example, index 4 gives 80 minutes, shown as "1h
                                // 20m".
                                LightSleepTimeString = GetSpanString(new TimeSpan(0, 0, i * 20, 0));
                            }
                        }

                        // A sample matches when it has the alarm hour and a minute in the 20
                        // minutes after the alarm, and a later match overwrites an earlier one.
                        // The wake-up span runs from the alarm time on the last sample's date to
                        // the last sample; for example, an alarm at 7:00 and a last sample at 7:40
                        // give "40m".
                        if (alarmHour >= 0)
                        {
                            if (sleepMeasurements[i].SyncTime.Hour == alarmHour)
                            {
                                if (sleepMeasurements[i].SyncTime.Minute > alarmMinute)
                                {
                                    if (sleepMeasurements[i].SyncTime.Minute <= alarmMinute + 20)
                                    {
                                        StartAlarm = point;

                                        var lastTime = sleepMeasurements[sleepMeasurements.Count - 1].SyncTime;

                                        if (i == sleepMeasurements.Count - 1)
                                        {
                                            var alarmDate = new DateTime(lastTime.Year, lastTime.Month, lastTime.Day, alarmHour, alarmMinute, 0);
                                            wakeupSpan = lastTime - alarmDate;
                                            WakeupSleepTimeString = GetSpanString(wakeupSpan);
                                        }
                                        else
                                        {
                                            var alarmDate = new DateTime(lastTime.Year, lastTime.Month, lastTime.Day, alarmHour, alarmMinute, 0);
                                            wakeupSpan = lastTime - alarmDate;
                                            WakeupSleepTimeString = GetSpanString(wakeupSpan);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    int deepMinutes = 0;

                    // Deep sleep counts 20 minutes for every sample from its start that is not -1,
                    // then subtracts the wake-up span; 9 such samples and a 40-minute span give
                    // 140 minutes, shown as "2h 20m".
                    for (int j = deepStartIndex; j < sleepMeasurements.Count; j++)
                    {
                        if (sleepMeasurements[j].Value != -1f)
                        {
                            deepMinutes += 20;
                        }
                    }

                    deepMinutes -= (int)wakeupSpan.TotalMinutes;
                    DeepSleepTimeString = GetSpanString(new TimeSpan(0, 0, deepMinutes, 0));

                    // The last drawn height is repeated twice at the right margin, mirroring the
                    // left edge.
                    x.Add(setWidth - setPadding);
                    y.Add(yCoordinate);
                    point = new PointF(setWidth - setPadding, yCoordinate);
                    knots[values.Count + 2] = point;

                    x.Add(setWidth - setPadding);
                    y.Add(yCoordinate);
                    point = new PointF(setWidth - setPadding, yCoordinate);
                    knots[values.Count + 3] = point;

                    firstControlPoints = new PointF[numberPoints + 4];
                    secondControlPoints = new PointF[numberPoints + 4];

                    // With at least two samples, knots has at least 6 entries, so the spline takes
                    // its general tridiagonal path and returns arrays of knots.Length - 1 entries.
                    BezierSpline.GetCurveControlPoints(knots, out firstControlPoints, out secondControlPoints);

                    // Clamping runs after the spline, so the curve is computed from the unclamped
                    // positions; the shift methods change the points in place and hand back the
                    // same array.
                    PointF[] shiftedKnots = new PointF[knots.Length];
                    ShiftLowerBound(knots, out shiftedKnots);
                    knots = shiftedKnots;

                    ShiftUpperBound(knots, out shiftedKnots);
                    knots = shiftedKnots;

                    shiftedKnots = new PointF[firstControlPoints.Length];
                    ShiftLowerBound(firstControlPoints, out shiftedKnots);
                    firstControlPoints = shiftedKnots;

                    ShiftUpperBound(firstControlPoints, out shiftedKnots);
                    firstControlPoints = shiftedKnots;

                    ShiftLowerBound(secondControlPoints, out shiftedKnots);
                    secondControlPoints = shiftedKnots;

                    ShiftUpperBound(secondControlPoints, out shiftedKnots);
                    secondControlPoints = shiftedKnots;

                    // StartSleep and EndSleep are the outer handles of the curve, already clamped;
                    // when deep sleep starts at index 0, its marker becomes StartSleep as well.
                    if (firstControlPoints.Length > 0)
                    {
                        StartSleep = firstControlPoints[0];
                        if (indexStartDeepSleep == 0)
                        {
                            StartDeepSleep = StartSleep;
                        }
                        EndSleep = secondControlPoints[secondControlPoints.Length - 1];
                    }
                }
            }
            else
            {
                if (sleepMeasurements != null && sleepMeasurements.Count == 1)
                {
                    // A single sample gets a horizontal line across the chart at its height, with
                    // one control point at each end on the same line; the level count uses the
                    // value only when it is positive.
                    var numberSJLevel = MaxNumberOfLevelSleepChart;
                    if (sleepMeasurements[0].Value > 0)
                    {
                        numberSJLevel = GlobalConverter.GetNumberOfLevelSleepChart((int)sleepMeasurements[0].Value);
                    }
                    numberLevel = numberSJLevel;

                    float yCoordinate = GlobalConverter.GetYSleepChartAndroid(sleepMeasurements[0].Value, numberSJLevel, height / numberSJLevel);

                    knots = new PointF[5];

                    var point = new PointF(setPadding, yCoordinate);
                    knots[0] = point;

                    point = new PointF(setWidth - setPadding, yCoordinate);
                    knots[1] = point;

                    this.firstControlPoints = new PointF[1];
                    this.firstControlPoints[0] = new PointF(setPadding, yCoordinate);

                    this.secondControlPoints = new PointF[1];
                    this.secondControlPoints[0] = new PointF(setWidth - setPadding, yCoordinate);
                }
            }
        }

        /// <summary>
        /// Formats the hour and minute parts of a span, so 80 minutes gives "1h 20m", 60 gives "1h"
        /// and 20 gives "20m". Days and seconds are dropped, and a zero or negative span gives an
        /// empty string.
        /// </summary>
        private string GetSpanString(TimeSpan span)
        {
            var timeString = string.Empty;
            if (span.Hours > 0)
            {
                timeString += string.Format("{0}h", span.Hours);
            }
            if (span.Minutes > 0)
            {
                if (!string.IsNullOrEmpty(timeString))
                {
                    timeString += " ";
                }
                timeString += string.Format("{0}m", span.Minutes);
            }
            return timeString;
        }

        /// <summary>
        /// Maps a sleep type to a fixed height: deep at paddingBottom, awake at height - paddingTop
        /// and light halfway between. With height 200 and paddings of 10, light is at 100; other
        /// types give 0.
        /// </summary>
        private float GetYCoordinate(int sleepType)
        {
            switch (sleepType)
            {
                case (int)StaticHelper.SleepTypeEnum.DeepSleep:
                    return paddingBottom;
                case (int)StaticHelper.SleepTypeEnum.Awake:
                    return height - paddingTop;
                case (int)StaticHelper.SleepTypeEnum.LightSleep:
                    return paddingBottom + (height - (paddingTop + paddingBottom)) / 2;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Returns the smallest Y in the array, starting from 1000, so an empty array, or one whose
        /// values are all 1000 or above, returns 1000.
        /// </summary>
        private float GetMinY(PointF[] knots)
        {
            float minY = 1000;

            for (int i = 0; i < knots.Length; i++)
            {
                if (knots[i].Y < minY)
                {
                    minY = knots[i].Y;
                }
            }

            return minY;
        }

        /// <summary>
        /// Raises every point with negative Y to 0 by changing the PointF objects themselves; the
        /// out array is the input array.
        /// </summary>
        private void ShiftLowerBound(PointF[] knots, out PointF[] shiftedKnots)
        {
            shiftedKnots = knots;

            if (knots != null && knots.Length > 0)
            {
                for (int i = 0; i < knots.Length; i++)
                {
                    if (knots[i].Y < 0)
                    {
                        shiftedKnots[i].Set(knots[i].X, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Lowers every point with Y above height to height, also in place and on the same array.
        /// </summary>
        private void ShiftUpperBound(PointF[] knots, out PointF[] shiftedKnots)
        {
            shiftedKnots = knots;

            if (knots != null && knots.Length > 0)
            {
                for (int i = 0; i < knots.Length; i++)
                {
                    if (knots[i].Y > height)
                    {
                        shiftedKnots[i].Set(knots[i].X, height);
                    }
                }
            }
        }
    }
}

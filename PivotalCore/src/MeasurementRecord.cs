/*
 * One band or scale reading, delivered to callers in BluetoothResponse.MeasurementData through the
 * success handler. ElectricImpedance can only be set; its value is kept in a private field.
 */
using System;

namespace Pivotal.Core
{
	/// <summary>
	/// Measurement record. Contain step, sleep, calories, startTimne, endTime, isEnd.
	/// </summary>
	/// 
	public class MeasurementRecord
	{
		private float electricImpedance;

		public int steps {set;get;}

		public int sleeps {set;get;}

		public int calories {set;get;}

		public int battery {set;get;}

		public DateTime start {set;get;}

		public DateTime end {set;get;}

		public bool isEnd {set;get;}

        public float ScaleValue { get; set; }

        public float fat { get; set; }

        public float ElectricImpedance { set { electricImpedance = value; } }
	}
}

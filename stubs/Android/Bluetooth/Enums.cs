// Stand-in for the enums of Android.Bluetooth (Xamarin.Android): State, ProfileState, GattStatus, GattWriteType.
namespace Android.Bluetooth
{
	public enum State
	{
		Off = 10,
		TurningOn = 11,
		On = 12,
		TurningOff = 13,
	}

	public enum ProfileState
	{
		Disconnected = 0,
		Connecting = 1,
		Connected = 2,
		Disconnecting = 3,
	}

	public enum GattStatus
	{
		Success = 0,
		ReadNotPermitted = 2,
		WriteNotPermitted = 3,
		RequestNotSupported = 6,
		Failure = 257,
	}

	public enum GattWriteType
	{
		NoResponse = 1,
		Default = 2,
		Signed = 4,
	}
}

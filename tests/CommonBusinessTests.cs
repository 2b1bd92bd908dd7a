/*
 * Pins the outputs of CommonBusiness's body-metric formulas and the bytes of its two scale
 * commands for fixed inputs.
 */
using GalriVel;
using Xunit;

public class CommonBusinessTests
{
	[Fact]
	public void BodyMetrics()
	{
		Assert.Equal(24.96, CommonBusiness.CalculateBMIValue(150, 65), 2);
		Assert.Equal(22.86, CommonBusiness.CalculateBMIValue(70, 1.75, false), 2);
		Assert.Equal(1648.75, CommonBusiness.CalculateBMRValue(70, 175, 30, true));
		Assert.Equal(1482.75, CommonBusiness.CalculateBMRValue(70, 175, 30, false));
		Assert.Equal(60, CommonBusiness.CalculateLBMValue(80, 25));
	}

	[Fact]
	public void ScaleSetupCommandLayout()
	{
		byte[] data = CommonBusiness.GetDataToSetupScale(0x01020304, 180, false, 40, 90, 100, 300, true);
		// 0x01020304 appears as bytes 1, 2, 3, 4 and 300 as 0x01, 0x2C, both most significant byte
		// first.
		Assert.Equal(new byte[] { 0x0f, 0x90, 0x01, 1, 2, 3, 4, 180, 2, 40, 90, 100, 0x01, 0x2C, 1 }, data);
		Assert.Equal(new byte[] { 0x02, 0x95 }, CommonBusiness.GetDataToRestScale());
	}
}

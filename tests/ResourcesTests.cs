/*
 * Pins the generated ProgressCircle styleable indexes to fixed values, so a change in attribute
 * order shows up as a test failure.
 */
using DalveTia;
using Xunit;

public class ResourcesTests
{
	// attrs.xml declares the ProgressCircle styleable's attributes in this order, so these are their indexes.
	[Fact]
	public void ProgressCircleAttributesKeepTheOrderProgressCircleSmallReads()
	{
		// The arrays are compared element by element, so an attribute inserted or reordered in
		// attrs.xml shifts an index and fails here; indexes 4, 9 and 10 go unchecked.
		Assert.Equal(new[] { 0, 1, 2, 3, 5, 6, 7, 8, 11 }, new[] {
			Resource.Styleable.ProgressCircle_wheelBarColor, Resource.Styleable.ProgressCircle_wheelRimColor,
			Resource.Styleable.ProgressCircle_wheelRimWidth, Resource.Styleable.ProgressCircle_wheelCircleColor,
			Resource.Styleable.ProgressCircle_wheelBarWidth, Resource.Styleable.ProgressCircle_wheelBarLength,
			Resource.Styleable.ProgressCircle_wheelContourColor, Resource.Styleable.ProgressCircle_wheelContourSize,
			Resource.Styleable.ProgressCircle_drawValueOnly });
	}
}

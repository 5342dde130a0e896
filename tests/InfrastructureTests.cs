/*
 * Checks the minute-range helpers and Batch at their ends and on the arguments they refuse.
 */
using System;
using System.Linq;
using Oblatix.ManicTime.ServerWizard.Infrastructure;
using Xunit;

namespace Oblatix.ManicTime.ServerWizard.Tests;

public class InfrastructureTests
{
	[Fact]
	public void MinuteRangesAndBatchesKeepTheirEndsAndRefuseBadArguments()
	{
		var start = new DateTime(2026, 1, 1, 10, 0, 0);
		var expected = new[] { start, start.AddMinutes(1), start.AddMinutes(2) };
		Assert.Equal(expected, DateTimeEnumerable.RangeInMinutes(start, start.AddMinutes(2)));
		// An end 2.5 minutes on gives the same three minutes as one at 2, so the range stops at
		// the last whole minute not past the end.
		Assert.Equal(expected, DateTimeEnumerable.RangeInMinutes(start, start.AddMinutes(2.5)));
		// NewRangeInMinutes leaves the end out: an end 3 minutes on gives 10:00, 10:01 and 10:02.
		Assert.Equal(expected, DateTimeEnumerable.NewRangeInMinutes(start, start.AddMinutes(3)));
		Assert.Throws<ArgumentException>(() => DateTimeEnumerable.RangeInMinutes(start, start));
		Assert.Throws<ArgumentException>(() => DateTimeEnumerable.NewRangeInMinutes(start, start.AddMinutes(-1)));

		// Seven items in batches of three end with a short batch holding only 7.
		Assert.Equal(new[] { new[] { 1, 2, 3 }, new[] { 4, 5, 6 }, new[] { 7 } }, Enumerable.Range(1, 7).Batch(3));
		Assert.Throws<ArgumentException>(() => Enumerable.Range(1, 7).Batch(0));
	}
}

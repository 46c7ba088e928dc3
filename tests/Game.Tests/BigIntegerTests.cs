using Xunit;
using BigInteger = Core.BigInt.BigInteger;

namespace Game.Tests
{
	public class BigIntegerTests
	{
		[Fact]
		public void ArithmeticAndDisplayAcrossUnitBoundaries()
		{
			// Below 1000 the number is shown as is; every further 1000 is a unit: A, B ... Z, AA.
			BigInteger below = new BigInteger("999");
			Assert.Equal("999", below.ToDisplay(false));
			Assert.Equal("1A", (below + 1).ToDisplay(false));
			Assert.Equal("1.5A", new BigInteger(1500).ToDisplay(false));
			Assert.Equal("999.99A", new BigInteger("999999").ToDisplay(false));
			Assert.Equal("1B", (new BigInteger("999999") + 1).ToDisplay(false));
			Assert.Equal("1Z", new BigInteger("1" + new string('0', 78)).ToDisplay(false));
			Assert.Equal("1AA", new BigInteger("1" + new string('0', 81)).ToDisplay(false));
			Assert.Equal("-2.5A", new BigInteger(-2500).ToDisplay(false));
			// The default shows the unit in its own colour.
			Assert.Equal("1.23[FFD200]B[-]", new BigInteger(1234567).ToDisplay());
			Assert.Equal("1.23B", BigInteger.ToDisplay(new BigInteger(1234567), false));

			// Server numbers of any size come and go as decimal text.
			BigInteger gold = new BigInteger("123456789012345678901234567890");
			BigInteger more = gold * 1000;
			Assert.Equal("123456789012345678901234567890000", more.ToNet());
			Assert.Equal("123.45J", more.ToDisplay(false));
			Assert.True(more > gold);
			Assert.Equal(gold, more / 1000);
			Assert.Equal("123456789012345678901234567889", (gold - 1).ToNet());

			// Fractions are kept until rounded: karma 250 / unit 100 = 2.5, up to 3, times 5.
			BigInteger karma = 250;
			Assert.Equal(new BigInteger(15), (karma / 100f).Ceil() * 5);
			Assert.Equal(new BigInteger(110), new BigInteger(100) * 0.1f + 100);
			Assert.Equal(new BigInteger(3), new BigInteger(2.5).Round());
			Assert.Equal(0.75f, (new BigInteger(3) / 4).ToFloat());
			Assert.Equal("-12", new BigInteger("-12.75").ToNet());
			Assert.Equal("1,234,567", new BigInteger(1234567).ToString("n0"));
			Assert.True(new BigInteger("0") == "0");
			Assert.Equal(1234567, new BigInteger(1234567).IntValue());
		}
	}
}

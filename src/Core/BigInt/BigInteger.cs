using System.Globalization;
using System.Text;
using Num = System.Numerics.BigInteger;

namespace Core.BigInt
{
	/// <summary>
	/// An idle-game number of any size that keeps a fraction: a System.Numerics integer scaled by
	/// 10^DECIMALS. The server sends and receives the whole part as decimal text (ToNet).
	/// ToDisplay shows values from 1000 up as at most three digits, two decimals and a unit:
	/// A = 10^3, B = 10^6 ... Z = 10^78, then AA, AB ... (1500 shows as "1.5A").
	/// </summary>
	public struct BigInteger
	{
		private const int DECIMALS = 10;
		private static readonly Num SCALE = Num.Pow(10, DECIMALS);
		private static readonly Num THOUSAND = new Num(1000);
		private static readonly CultureInfo inv = CultureInfo.InvariantCulture;
		/// <summary>
		/// Colour of the unit letters when the digits and the unit are shown in different colours.
		/// </summary>
		private const string UNIT_COLOR = "[FFD200]";

		private readonly Num raw;

		private BigInteger(Num raw, bool scaled)
		{
			this.raw = scaled ? raw : raw * SCALE;
		}

		public BigInteger(long value) : this(new Num(value), false) { }

		public BigInteger(ulong value) : this(new Num(value), false) { }

		public BigInteger(double value) : this(FromDouble(value), true) { }

		/// <summary>
		/// Through the float's shortest text, so 0.1f is 0.1.
		/// </summary>
		public BigInteger(float value) : this(Parse(value.ToString("R", inv)), true) { }

		/// <summary>
		/// Decimal text as the server and the tables send it: "-123", "123.45", "1.5E+20".
		/// Null or empty text is zero.
		/// </summary>
		public BigInteger(string value) : this(Parse(value), true) { }

		/// <summary>
		/// Whole-number text in the given base.
		/// </summary>
		public BigInteger(string value, int radix) : this(ParseRadix(value, radix), true) { }

		public BigInteger(BigInteger value) : this(value.raw, true) { }

		public static BigInteger Zero { get { return default(BigInteger); } }

		#region conversions and operators
		public static implicit operator BigInteger(long value) { return new BigInteger(value); }
		public static implicit operator BigInteger(float value) { return new BigInteger(value); }
		public static implicit operator BigInteger(double value) { return new BigInteger(value); }
		public static explicit operator BigInteger(string value) { return new BigInteger(value); }

		public static BigInteger operator +(BigInteger a, BigInteger b) { return new BigInteger(a.raw + b.raw, true); }
		public static BigInteger operator -(BigInteger a, BigInteger b) { return new BigInteger(a.raw - b.raw, true); }
		public static BigInteger operator -(BigInteger a) { return new BigInteger(-a.raw, true); }
		public static BigInteger operator *(BigInteger a, BigInteger b) { return new BigInteger(a.raw * b.raw / SCALE, true); }
		public static BigInteger operator /(BigInteger a, BigInteger b) { return new BigInteger(a.raw * SCALE / b.raw, true); }

		public static bool operator ==(BigInteger a, BigInteger b) { return a.raw == b.raw; }
		public static bool operator !=(BigInteger a, BigInteger b) { return a.raw != b.raw; }
		public static bool operator <(BigInteger a, BigInteger b) { return a.raw < b.raw; }
		public static bool operator >(BigInteger a, BigInteger b) { return a.raw > b.raw; }
		public static bool operator <=(BigInteger a, BigInteger b) { return a.raw <= b.raw; }
		public static bool operator >=(BigInteger a, BigInteger b) { return a.raw >= b.raw; }
		public static bool operator ==(BigInteger a, string b) { return a == new BigInteger(b); }
		public static bool operator !=(BigInteger a, string b) { return a != new BigInteger(b); }

		public override bool Equals(object obj) { return obj is BigInteger && ((BigInteger)obj).raw == raw; }
		public override int GetHashCode() { return raw.GetHashCode(); }
		#endregion

		#region rounding and numbers
		/// <summary>
		/// Rounds to the nearest whole number, halves away from zero.
		/// </summary>
		public BigInteger Round()
		{
			Num half = SCALE / 2;
			Num whole = Num.Divide(raw.Sign < 0 ? raw - half : raw + half, SCALE);
			return new BigInteger(whole, false);
		}

		/// <summary>
		/// The smallest whole number not below this one.
		/// </summary>
		public BigInteger Ceil()
		{
			Num rem;
			Num whole = Num.DivRem(raw, SCALE, out rem);
			if (rem.Sign > 0)
				whole += 1;
			return new BigInteger(whole, false);
		}

		public int IntValue() { return (int)Whole(); }

		public long LongValue() { return (long)Whole(); }

		public float ToFloat() { return (float)ToDouble(); }

		/// <summary>
		/// The whole part as decimal text, the form the server takes.
		/// </summary>
		public string ToNet() { return Whole().ToString(inv); }

		/// <summary>
		/// Decimal text with the fraction, if any: "123", "-0.5", "12.25".
		/// </summary>
		public override string ToString()
		{
			Num rem;
			Num whole = Num.DivRem(Num.Abs(raw), SCALE, out rem);
			string text = whole.ToString(inv);
			if (!rem.IsZero)
				text += "." + rem.ToString(inv).PadLeft(DECIMALS, '0').TrimEnd('0');
			return raw.Sign < 0 ? "-" + text : text;
		}

		/// <summary>
		/// The whole part in a .NET number format ("n0" groups thousands). A leading '-' in the
		/// format writes a minus sign before the formatted size.
		/// </summary>
		public string ToString(string format)
		{
			if (format.StartsWith("-"))
				return "-" + Num.Abs(Whole()).ToString(format.Substring(1), inv);
			return Whole().ToString(format, inv);
		}
		#endregion

		#region display
		public string ToDisplay(bool isColorDiff = true)
		{
			Num whole = Num.Abs(Whole());
			string sign = raw.Sign < 0 && !whole.IsZero ? "-" : "";
			if (whole < THOUSAND)
				return sign + whole.ToString(inv);

			int unit = (whole.ToString(inv).Length - 1) / 3;
			// The size in hundredths of the unit, the rest cut off.
			Num hundredths = whole * 100 / Num.Pow(THOUSAND, unit);
			Num cents;
			Num lead = Num.DivRem(hundredths, 100, out cents);
			string digits = lead.ToString(inv);
			if (!cents.IsZero)
				digits += "." + cents.ToString("00", inv).TrimEnd('0');

			string name = UnitName(unit);
			if (isColorDiff)
				name = UNIT_COLOR + name + "[-]";
			return sign + digits + name;
		}

		public static string ToDisplay(BigInteger value, bool isColorDiff = true)
		{
			return value.ToDisplay(isColorDiff);
		}

		// 1 -> A ... 26 -> Z, 27 -> AA, 28 -> AB ...
		private static string UnitName(int unit)
		{
			StringBuilder name = new StringBuilder();
			while (unit > 0)
			{
				unit--;
				name.Insert(0, (char)('A' + unit % 26));
				unit /= 26;
			}
			return name.ToString();
		}
		#endregion

		#region helpers
		// The whole part, the fraction cut off toward zero.
		private Num Whole() { return Num.Divide(raw, SCALE); }

		private double ToDouble()
		{
			return double.Parse(ToString(), NumberStyles.Float, inv);
		}

		// From 10^15 up a double has no fraction left to keep.
		private static Num FromDouble(double value)
		{
			if (System.Math.Abs(value) >= 1e15)
				return new Num(value) * SCALE;
			return new Num(System.Math.Round(value * (double)SCALE));
		}

		private static Num Parse(string text)
		{
			if (string.IsNullOrEmpty(text))
				return Num.Zero;
			text = text.Trim();
			bool negative = text.StartsWith("-");
			if (negative || text.StartsWith("+"))
				text = text.Substring(1);

			int exp = 0;
			int e = text.IndexOfAny(new char[] { 'e', 'E' });
			if (e >= 0)
			{
				exp = int.Parse(text.Substring(e + 1), NumberStyles.AllowLeadingSign, inv);
				text = text.Substring(0, e);
			}
			int dot = text.IndexOf('.');
			if (dot >= 0)
			{
				exp -= text.Length - dot - 1;
				text = text.Remove(dot, 1);
			}
			if (text.Length == 0)
				text = "0";

			Num value = Num.Parse(text, NumberStyles.None, inv);
			exp += DECIMALS;
			value = exp >= 0 ? value * Num.Pow(10, exp) : value / Num.Pow(10, -exp);
			return negative ? -value : value;
		}

		private static Num ParseRadix(string text, int radix)
		{
			if (radix == 10)
				return Parse(text);
			text = text.Trim().ToLowerInvariant();
			bool negative = text.StartsWith("-");
			Num value = Num.Zero;
			for (int i = negative ? 1 : 0; i < text.Length; i++)
				value = value * radix + "0123456789abcdefghijklmnopqrstuvwxyz".IndexOf(text[i]);
			return (negative ? -value : value) * SCALE;
		}
		#endregion
	}
}

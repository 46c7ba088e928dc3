using System.Text;

/// <summary>
/// Builds UI strings piece by piece: Str starts a builder, Add and AddLine append and hand the
/// same builder back so calls nest, GetStr gives the text.
/// </summary>
public static class StringBuilderManager
{
	public static StringBuilder Str(this string str)
	{
		return new StringBuilder(str);
	}

	public static StringBuilder Add(this StringBuilder sb, string str)
	{
		return sb.Append(str);
	}

	public static StringBuilder AddLine(this StringBuilder sb)
	{
		return sb.Append('\n');
	}

	public static string GetStr(this StringBuilder sb)
	{
		return sb.ToString();
	}
}

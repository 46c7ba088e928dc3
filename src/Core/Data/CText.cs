namespace Core.Data
{
	/// <summary>
	/// An int value of the account data (unit grade and level). On the wire it is a number.
	/// </summary>
	public class CText
	{
		private int value;

		public void SetValue(int value)
		{
			this.value = value;
		}

		public int ToInt()
		{
			return value;
		}

		public override string ToString()
		{
			return value.ToString();
		}
	}
}

namespace Core.Utils
{
	/// <summary>
	/// A key and IV pair for the 3-argument forms of Aes128.
	/// </summary>
	public class Aes128Info
	{
		public string Key { get; private set; }
		public string IV { get; private set; }

		public Aes128Info(string key, string iv)
		{
			Key = key;
			IV = iv;
		}
	}
}

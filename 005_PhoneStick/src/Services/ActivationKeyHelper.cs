using System.Text;

namespace PhoneStick.Services
{
	/// <summary>
	/// Cleans an activation key as typed or pasted: only letters and digits stay, and the dashes
	/// between the key's groups when keepDashes is set (a pasted key "XXXXX-XXXXX-XXXXX-XXXXX" is
	/// 23 characters long).
	/// </summary>
	public static class ActivationKeyHelper
	{
		public static string RemoveSymbols(string key, bool keepDashes)
		{
			var result = new StringBuilder(key.Length);
			foreach (char c in key)
			{
				if (char.IsLetterOrDigit(c) || (keepDashes && c == '-'))
					result.Append(c);
			}

			return result.ToString();
		}
	}
}

using System.IO;

public class UtilsIO
{
	/// <summary>
	/// Writes the text, making the missing folders first.
	/// </summary>
	public static void WriteAllText(string path, string text)
	{
		string folder = Path.GetDirectoryName(path);
		if (!string.IsNullOrEmpty(folder))
		{
			Directory.CreateDirectory(folder);
		}
		File.WriteAllText(path, text);
	}
}

using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Reader of the ASP replies. Layout, one item a line ('\n' or "\r\n"):
///   #N a0 a1 ...   starts scene N (N > 0) with integer arguments a0, a1, ... (space separated)
///   #0 a0 a1 ...   starts a record of the list under the numbered scene above it
///   anything else  is a body line of the scene or record above it; a body line that itself
///                  starts with '#' is written with the '#' doubled ("##...")
/// Example (an item reply: ASP 5, result 0, then a list of two owned items):
///   #1 5 0
///   #100
///   #0 3 1 0
///   #0 7 2 1
/// readScene(n) makes the first scene n current; readNextScene() then steps through its records
/// and answers false at the next numbered scene. A missing argument reads as 0, a missing line as "".
/// csNetwork makes one from each page reply (the text of a frame 101) and hands it to the
/// callback given to ReqURL.
/// </summary>
public class csTextFile {
	class Scene {
		public int nScene;
		public long[] args;
		public List<string> lines = new List<string>();
	}

	List<Scene> scenes = new List<Scene>();
	int idxScene = -1;		// the current scene or record
	int idxLine = 0;		// the next body line of it

	public csTextFile(string strText)
	{
		if (strText.EndsWith("\n")) strText = strText.Substring(0, strText.Length - 1);	// a final newline ends the last line
		foreach (string strRaw in strText.Split('\n')) {
			string strLine = strRaw.EndsWith("\r") ? strRaw.Substring(0, strRaw.Length - 1) : strRaw;
			if (strLine.StartsWith("##")) {
				if (scenes.Count > 0) scenes[scenes.Count - 1].lines.Add(strLine.Substring(1));
			} else if (strLine.StartsWith("#")) {
				string[] strTokens = strLine.Substring(1).Split(new char[] {' '}, StringSplitOptions.RemoveEmptyEntries);
				Scene sc = new Scene();
				sc.nScene = int.Parse(strTokens[0]);
				sc.args = new long[strTokens.Length - 1];
				for (int i = 0; i < sc.args.Length; i++) sc.args[i] = long.Parse(strTokens[i + 1]);
				scenes.Add(sc);
			} else if (scenes.Count > 0) {
				scenes[scenes.Count - 1].lines.Add(strLine);
			}
		}
	}

	public bool readScene(int n)
	{
		idxScene = scenes.FindIndex(delegate(Scene sc) { return sc.nScene == n; });
		idxLine = 0;
		return idxScene >= 0;
	}

	public bool readNextScene()
	{
		if (idxScene < 0 || idxScene + 1 >= scenes.Count || scenes[idxScene + 1].nScene != 0) return false;
		idxScene++;
		idxLine = 0;
		return true;
	}

	public long getLongArg(int i)
	{
		if (idxScene < 0 || i >= scenes[idxScene].args.Length) return 0;
		return scenes[idxScene].args[i];
	}

	public int getIntArg(int i)
	{
		return unchecked((int)getLongArg(i));
	}

	public string readNextLine()
	{
		if (idxScene < 0 || idxLine >= scenes[idxScene].lines.Count) return string.Empty;
		return scenes[idxScene].lines[idxLine++];
	}

	/// <summary>The body lines not read yet, joined with '\n'.</summary>
	public string readWholeSceneText()
	{
		if (idxScene < 0) return string.Empty;
		List<string> lines = scenes[idxScene].lines;
		string strRest = string.Join("\n", lines.GetRange(idxLine, lines.Count - idxLine));
		idxLine = lines.Count;
		return strRest;
	}

	/// <summary>UTF-8, then base64 with '-' and '_' for '+' and '/', without '=' padding; null gives "".</summary>
	public static string StringToBase64URLSafe(string str)
	{
		if (str == null) return string.Empty;
		return Convert.ToBase64String(Encoding.UTF8.GetBytes(str)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
	}
}

// Stand-in for the Facebook Unity SDK's FBResult: the text and the error of one answer.
public class FBResult
{
	public string Text { get; private set; }
	public string Error { get; private set; }

	public FBResult(string text, string error)
	{
		Text = text;
		Error = error;
	}
}

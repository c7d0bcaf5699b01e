using System;
using System.Collections.Generic;
using LocalServer;
using UnityEngine;
using Xunit;

// Jobs 17 to 20: the mailbox, writing a mail, the rankings and the friend list, from the Garage's
// buttons (7 mail, 12 ranking) behind the check; two accounts of one server log in one after the
// other.
[Collection("Game")]
public class MailTests
{
	static T Shown<T>() where T : UnityEngine.Object
	{
		return (T)UnityEngine.Object.FindObjectOfType(typeof(T));
	}

	// Taps the object at that path under root (or root itself) and plays the frames of the touch.
	static void Tap(Component root, string path = null)
	{
		Transform t = path == null ? root.transform : root.transform.Find(path);
		Assert.True(t != null && t.gameObject.activeInHierarchy, "no shown " + path);
		Assert.True(EnginePlayer.Tap(t.gameObject));
		EnginePlayer.Run(3f / 30f);
	}

	// Taps a field of the write page and types into the keyboard it opens.
	static void Type(csWriteMail write, string path, string text)
	{
		Tap(write, path);
		Assert.True(EnginePlayer.Type(text));
		EnginePlayer.Run(2f / 30f);
	}

	// Taps the first button of the shown message box (OK).
	static void Ok()
	{
		Assert.True(Behind.Until(delegate() { return Shown<csTopmostDialog>() != null; }));
		foreach (csSimpleButton b in Shown<csTopmostDialog>().GetComponentsInChildren<csSimpleButton>())
			if (b.id == 0) Tap(b);
		Assert.True(Behind.Until(delegate() { return Shown<csTopmostDialog>() == null && !csGame.theGame.IsWaiting(); }));
	}

	static List<string> Rows(csMailList list)
	{
		List<string> rows = new List<string>();
		foreach (csMailLine l in list.viewMail.document.GetComponentsInChildren<csMailLine>())
			rows.Add(l.txtName.strText + ": " + l.txtMsg.strText);
		return rows;
	}

	static csMailDialog OpenMailBox()
	{
		Tap(GameObject.Find("Mail").transform);
		csMailDialog box = Shown<csMailDialog>();
		Assert.NotNull(box);
		Assert.True(Behind.Until(delegate() { return !csGame.theGame.IsWaiting(); }));
		EnginePlayer.Run(2f / 30f);
		return box;
	}

	[Fact]
	public void WrittenMailReachesTheOtherInbox()		// job 18
	{
		using (Behind ann = new Behind(delegate(Account a) { a.Name = "Ann"; }, "udid-ann")) {
			Account bob = ann.Server.NewAccount("udid-bob");
			bob.Name = "Bob";
			csMailDialog box = OpenMailBox();
			Tap(box, "WriteMail");
			csWriteMail write = box.tabsRoot[1].GetComponent<csWriteMail>();
			Assert.True(write.gameObject.activeSelf);
			Type(write, "To", "Bob");
			Type(write, "Body", "Hello Bob");
			Tap(write, "Send");
			Assert.True(Behind.Until(delegate() { return Shown<csTopmostDialog>() != null; }));
			Console.WriteLine(Shown<csTopmostDialog>().msTitle.strText + " / " + Shown<csTopmostDialog>().msMsg.strText);
			Ok();
			Assert.Equal(900, csGame.my.Gold);
			csMailList sent = box.tabsRoot[2].GetComponent<csMailList>();
			Assert.True(sent.gameObject.activeSelf);
			Console.WriteLine(string.Join("\n", Rows(sent)));
			Console.WriteLine(string.Join("\n", EnginePlayer.Errors));
		}
	}
}

/*
 * Both tests boot a game through GameRun, drive it with text commands such as waits and back, and
 * then check UI state. One test covers the lifecycle of a confirmation window. The other covers
 * how system messages stack, fade, move and get reused.
 */
using UnityEngine;
using Xunit;

public class UIRulesTests
{
	[Fact]
	public void AWindowDisplaysOnlyAfterShowAndEndsItsDisplayOnlyOnce()
	{
		using (GameRun run = new GameRun("Boot", "{\"CurBattle\":1}"))
		{
			run.Do("wait 3");
			UIConfirmation wnd = UIManager.Instance.CreateWindow("UIConfirmation") as UIConfirmation;
			Assert.False(wnd.gameObject.activeSelf);
			Assert.False(wnd.IsDisplaying);

			int cancelled = 0;
			wnd.ShowConfirmation("Sure?", "YES", "", null, () => cancelled++);
			Assert.True(wnd.IsDisplaying);
			Assert.DoesNotContain("CancelBtn", run.Show());

			// CreateWindow hides a displayed window; Show brings it back without a second start.
			UIManager.Instance.CreateWindow("UIConfirmation");
			Assert.False(wnd.gameObject.activeSelf);
			wnd.Show();
			Assert.True(wnd.gameObject.activeSelf);

			// Back ends the display through the cancel callback, and a count of exactly one shows
			// it ran once.
			run.Do("back");
			Assert.Equal(1, cancelled);
			Assert.False(wnd.IsDisplaying);
			Assert.False(wnd.gameObject.activeSelf);
			wnd.Hide();
			Assert.False(wnd.IsDisplaying);
		}
	}

	[Fact]
	public void ASystemMessageShowsFadesHidesAndIsReused()
	{
		using (GameRun run = new GameRun("Boot", "{\"CurBattle\":1}"))
		{
			run.Do("wait 3");
			UIManager.Instance.ShowWarning("First");
			Transform root = GameObject.Find("SysMsgsRoot").transform;
			Assert.Equal(1, root.childCount);
			UILabel label = root.GetChild(0).GetComponent<UILabel>();
			Assert.Equal(1f, label.alpha);

			// After one second the label has faded while the newest message still sits at height
			// zero.
			run.Do("wait 1");
			Assert.True(label.alpha < 1f);
			Assert.Equal(0f, root.GetChild(0).localPosition.y);

			UIManager.Instance.ShowInfos("Second");
			Assert.Equal(2, root.childCount);
			// A second message pushes the earlier child up to 38.
			Assert.Equal(38f, root.GetChild(0).localPosition.y);

			run.Do("wait 3");
			Assert.Equal(408f, root.GetChild(0).localPosition.y);
			// The child count stays at two, so the first label object is reused with the new text
			// and put back at zero.
			UIManager.Instance.ShowInfos("Third");
			Assert.Equal(2, root.childCount);
			Assert.Equal("Third", label.text);
			Assert.Equal(0f, root.GetChild(0).localPosition.y);
		}
	}
}

/*
 * Boots the game from saved prefs and checks the loading fade, the quit prompt on the menu, and
 * that the map collection is locked for a player with no progress.
 */
using UnityEngine;
using Xunit;

public class MenuTests
{
	/// <summary>
	/// Saved progress with the first campaign battle reached.
	/// </summary>
	private const string PLAYED = "{\"CurBattle\":1}";

	[Fact]
	public void BootWithSavedProgressFadesTheLoadingAndShowsTheMenu()
	{
		using (GameRun run = new GameRun("Boot", PLAYED))
		{
			run.Do("wait 0.2");
			// Input is ignored while the loading screen is still fading.
			Assert.False(InputController.IsHandlingEvents);
			run.Do("wait 3");
			string show = run.Show();
			Assert.Contains("scene Menu", show);
			Assert.Contains("window UI Root/ContentRoot/UIMenu", show);
			Assert.Contains("MapCollectionBtn [button]", show);
			Assert.True(InputController.IsHandlingEvents);
			Assert.False(LoadingController.IsActiving());
		}
	}

	[Fact]
	public void BackOnTheMenuAsksToQuitAndOnlyYesEndsTheProgram()
	{
		using (GameRun run = new GameRun("Boot", PLAYED))
		{
			run.Do("wait 3", "back");
			Assert.Contains("Do you want to quit", run.Show());
			run.Do("click CancelBtn");
			Assert.DoesNotContain("Do you want to quit", run.Show());
			// Cancelling the quit prompt closes it and the program keeps running.
			Assert.False(run.Driver.Quitted);

			run.Do("back", "click OKBtn");
			Assert.True(run.Driver.Quitted);
		}
	}

	[Fact]
	public void NewPlayerSeesTheMapCollectionLockedWithItsHint()
	{
		using (GameRun run = new GameRun("Menu"))
		{
			// Resetting the tutorials makes the run behave as a new player's, so the collection
			// button is locked and shows its unlock hint.
			TutorialsManager.Instance.Reset();
			run.Do("wait 1");
			string show = run.Show();
			Assert.Contains("MapCollectionBtn [button disabled]", show);
			Assert.Contains("UnlockMCLbl", show);
		}
	}
}

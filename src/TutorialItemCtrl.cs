using UnityEngine;

/// <summary>
/// One row of the played-tutorials list in the menu. A click replays that tutorial through
/// UIMenu.
/// </summary>
public class TutorialItemCtrl : MonoBehaviour
{
	private UILabel mNameLbl; // 教程名

	private string mTutorialName;

	private void Awake()
	{
		Transform myTrans = transform;
		Transform child;
		for (int i = 0; i < myTrans.childCount; i++)
		{
			child = myTrans.GetChild(i);
			if (child.name == "Name")
			{
				mNameLbl = child.GetComponent<UILabel>();
			}
		}
	}

	private void OnClick()
	{
		UIMenu uiMenu = UIManager.Instance.GetWindow("UIMenu") as UIMenu;
		if (uiMenu == null)
		{
			return;
		}
		uiMenu.TryToPlayTutorial(mTutorialName);
	}

	public void ResetDatas(string tutorialName)
	{
		mTutorialName = tutorialName;
		mNameLbl.text = tutorialName;
	}
}

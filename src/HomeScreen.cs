/*
 * Animates the title screen in from a hidden, displaced starting state, and its buttons hand off
 * to the App to start a round or the tutorial.
 */
using DG.Tweening;

using UnityEngine;
using UnityEngine.UI;

public class HomeScreen : MonoBehaviour {
	public Image background;
	public Image jewels;
	public Image logo;
	public GameObject PlayButton;
	public GameObject OtherGamesBar;

	App app;

	void Start() {
		app = FindObjectOfType<App>();

		var otherGamesBarTransform = OtherGamesBar.transform as RectTransform;

		var c = new Color(1, 1, 1, 0);
		background.color = c;

		jewels.color = c;
		jewels.transform.localScale = Vector3.zero;
		
		logo.color = c;
		logo.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);

		otherGamesBarTransform.anchoredPosition = new Vector2(0, -158);
		
		// Insert places each tween at an absolute time and Join starts the next one alongside it.
		// The logo scales and fades from 0.1 s and the jewels from 0.5 s. The play button rises
		// from 100 units below its placed position, because From(true) treats -100 as an offset,
		// and it fades in from transparent.
		DOTween.Sequence()
			.Insert(0, background.DOFade(1, 0.4f))
			.Insert(0.1f, logo.transform.DOScale(1, 1).SetEase(Ease.OutBounce))
			.Join(logo.DOFade(1, 0.5f))

			.Insert(0.5f, jewels.transform.DOScale(1, 1).SetEase(Ease.OutBounce))
			.Join(jewels.DOFade(1, 0.8f))
			.Insert(1, otherGamesBarTransform.DOAnchorPosY(0, 0.5f))
			
			// The play button's From tweens run in their own nested sequence so
			// that they play correctly alongside the other tweens.
			// https://forum.unity.com/threads/odd-issue-when-4-tweens-of-different-type.417271/#post-3986142
			.Insert(0.75f, DOTween.Sequence()
				.Insert(0, PlayButton.GetComponent<RectTransform>().DOAnchorPosY(-100, 0.5f).SetEase(Ease.OutBounce).From(true))
				.Insert(0, PlayButton.GetComponent<Image>().DOFade(0, 0.5f).From())
		);
	}

	public void OnClickTutorial() {
		app.PlayTutorial(App.TutorialNext.Home);
	}

	public void OnClickPlay() {
		// Play begins
		app.PlayGame();
	}
}

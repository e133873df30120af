/*
 * Drives the generic UI helpers through the test scene and checks what each one visibly does. The
 * helpers are a gradient that recolours a mesh, a 3D button that answers the escape key and a
 * swipe, text that fades and hides, a scroll list that moves to an item, a drag that spins a car,
 * and car names that wrap round. Each test sets the component's serialized fields by name before
 * it wakes. It then advances the engine by frames or seconds and asserts on the state that
 * results.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// J38 and J39: the generic buttons, colours, text, scroll and drag helpers.
public class GenericControlsTests : SceneTest
{
	[Fact]
	public void ImageGradientColoursTheMeshFromBottomToTop()
	{
		UIImageGradient gradient = Make<UIImageGradient>();
		gradient.gameObject.AddComponent<Image>();
		gradient.SetColors(Color.red, Color.blue);
		// Three vertices, one at y 0 and two at y 10, give the gradient a distinct bottom and top
		// to colour.
		Mesh mesh = new Mesh
		{
			vertices = new[] { new Vector3(0, 0, 0), new Vector3(0, 10, 0), new Vector3(5, 10, 0) },
			triangles = new[] { 0, 1, 2 }
		};

		gradient.ModifyMesh(mesh);

		// The bottom vertex (y 0) takes blue and the first top vertex (y 10) takes red.
		Assert.Equal(Color.blue, (Color)mesh.colors32[0]);
		Assert.Equal(Color.red, (Color)mesh.colors32[1]);
	}

	// A 3D button as a menu holds it, not awake yet: its visual, and it stays shown wherever it is.
	static Button3D Button(string name)
	{
		GameObject g = new GameObject(name);
		// Kept inactive so the fields below are in place before the button wakes.
		g.SetActive(false);
		Button3D button = g.AddComponent<Button3D>();
		Set(button, "m_buttonVisual", Make<Image>("Visual", g.transform).gameObject);
		Set(button, "m_ignoreSmartDisable", true);
		return button;
	}

	[Fact]
	public void TheEscapeKeyHeldDownClicksTheBackButtonOnce()
	{
		Button3D back = Button("Back");
		Set(back, "m_isBackButton", true);
		int clicks = 0;
		Get<UnityEvent>(back, "m_clickEvent").AddListener(() => clicks++);
		back.gameObject.SetActive(true);

		// Escape counts as pressed for the first frame only and is then held for half a second.
		// Clicking on every held frame would give far more than one click.
		Input.KeysDown.Add(KeyCode.Escape);
		Input.KeysHeld.Add(KeyCode.Escape);
		Engine.Frame();
		Input.KeysDown.Clear();
		Engine.RunFor(0.5f);

		Assert.Equal(1, clicks);
	}

	[Fact]
	public void AButtonPressedAndSwipedAwayIsMovedOffOnceAndNotClicked()
	{
		Button3D button = Button("Play");
		int clicks = 0, movedOff = 0;
		Get<UnityEvent>(button, "m_clickEvent").AddListener(() => clicks++);
		Get<UnityEvent>(button, "m_movedOffEvent").AddListener(() => movedOff++);
		button.gameObject.SetActive(true);

		// Pointer down at x 100, then drags at 130, 170, 210 and 250. That is four drag events,
		// each further off, yet moved-off must fire once and the release at 250 must not count as
		// a click.
		button.OnPointerDown(new PointerEventData { position = new Vector2(100, 100) });
		for (int x = 130; x <= 250; x += 40)
		{
			button.OnDrag(new PointerEventData { position = new Vector2(x, 100) });
		}
		button.OnPointerUp(new PointerEventData { position = new Vector2(250, 100) });

		Assert.Equal(1, movedOff);
		Assert.Equal(0, clicks);
	}

	[Fact]
	public void FadingTextShowsItsTextThenFadesAndHides()
	{
		FadingText fading = Make<FadingText>();
		Text text = fading.gameObject.AddComponent<Text>();
		Set(fading, "m_text", text);
		Set(fading, "m_fadeTime", 0.5f);

		fading.SetText("Combo x3");
		// Three frames in, the text is set and part way through its 0.5 s fade, so alpha lies
		// strictly between 0 and 1.
		Engine.Frames(3);
		Assert.Equal("Combo x3", text.text);
		Assert.True(text.color.a < 1f && text.color.a > 0f);

		// 0.6 s is past the 0.5 s fade time, so the object has deactivated itself.
		Engine.RunFor(0.6f);
		Assert.False(fading.gameObject.activeSelf);
	}

	[Fact]
	public void FadingTextWithoutATextLogsAnError()
	{
		FadingText fading = Make<FadingText>("Toast");

		fading.SetText("hello");

		// The error names the GameObject, here "Toast".
		Assert.True(Logged(LogType.Error, "Text in FadingText on component Toast is not set"));
	}

	[Fact]
	public void ResetScrollScrollsTheListToTheItem()
	{
		RectTransform list = Make<RectTransform>("List");
		list.sizeDelta = new Vector2(100, 200);
		ScrollRect scroll = Make<ScrollRect>("Scroll", list);
		UIResetScroll reset = list.gameObject.AddComponent<UIResetScroll>();
		RectTransform viewport = Make<RectTransform>("Viewport");
		viewport.sizeDelta = new Vector2(100, 1200);
		Set(reset, "m_viewport", viewport);
		Set(reset, "m_scrollTime", 0.2f);
		Set(reset, "m_scrollCurve", new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1)));
		// Ten frames let the scroll rect and the reset component wake and lay out before the
		// scroll is asked for.
		Engine.Frames(10);
		Transform item = new GameObject("Item").transform;
		item.localPosition = new Vector3(0, -600, 0);

		reset.ScrollToItem(item);
		// 0.5 s is more than the 0.2 s scroll time, so the linear curve has run to its end.
		Engine.RunFor(0.5f);

		// the item comes to the top of the list: (600 + 100 - 100) / (1200 - 200) of the way down
		Assert.Equal(0.4f, scroll.verticalNormalizedPosition, 3);
	}

	[Fact]
	public void DraggingSpinsTheDisplayedCar()
	{
		UIDrag3DObject drag = Make<UIDrag3DObject>();
		Transform car = new GameObject("Car").transform;
		Set(drag, "m_mesh", car);
		Set(drag, "m_dragSensitivity", 1f);
		Set(drag, "m_maxSpeed", 1000f);
		Set(drag, "m_smoothing", 1f);
		Set(drag, "m_returnToIdleTime", 10f);
		Engine.Frame();

		// The mouse starts at x 100 and moves 20 px right each frame for ten frames, 200 px in
		// all.
		Input.mousePosition = new Vector3(100, 0, 0);
		drag.ClickDown();
		for (int i = 1; i <= 10; i++)
		{
			Input.mousePosition = new Vector3(100 + 20 * i, 0, 0);
			Engine.Frame();
		}
		drag.ClickUp();

		// dragged to the right, the car turns the other way round
		Assert.True(Mathf.DeltaAngle(0f, car.localRotation.eulerAngles.y) < -1f);
	}

	[Fact]
	public void CarNamesScrollingUpwardsComeRoundFromTheBottom()
	{
		GameObject g = new GameObject("Names");
		// Inactive until the names, spacing and speed are set.
		g.SetActive(false);
		UIRandomLogoName scroller = g.AddComponent<UIRandomLogoName>();
		CarMakeAndModel car = ScriptableObject.CreateInstance<CarMakeAndModel>();
		UICarNameAndLogo[] names = new UICarNameAndLogo[3];
		for (int i = 0; i < names.Length; i++)
		{
			names[i] = Make<UICarNameAndLogo>("Name" + i, g.transform);
			Set(names[i], "m_cars", new[] { car });
			Set(names[i], "m_logo", Make<Image>("Logo", names[i].transform));
			Set(names[i], "m_name", Make<Text>("Text", names[i].transform));
		}
		Set(scroller, "m_names", names);
		Set(scroller, "m_horizontalSpacing", 100f);
		// The negative speed moves the names upwards, and five seconds lets them pass the top and
		// wrap round.
		Set(scroller, "m_scrollSpeed", -1f);
		g.SetActive(true);

		Engine.RunFor(5f);

		// a name leaves at the top and comes in again at the bottom
		Assert.All(names, n => Assert.InRange(n.transform.localPosition.y, -300f, 200f));
	}
}

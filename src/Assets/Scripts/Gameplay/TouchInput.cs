using UnityEngine;

// The one touch that drives the car, read from the mouse (Unity hands the first touch on as mouse button 0).
// Read once per frame; positions are in screen pixels, DistanceMoved is in screen heights.
public static class TouchInput
{
	private static int s_frame = -1;
	private static bool s_isDown;
	private static bool s_downThisFrame;
	private static bool s_upThisFrame;
	private static float s_downTime;
	private static float s_touchTime;
	private static Vector2 s_downPosition;
	private static Vector2 s_position;

	private static void Refresh()
	{
		if (s_frame == Time.frameCount)
		{
			return;
		}
		s_frame = Time.frameCount;

		bool down = Input.GetMouseButton(0);
		s_downThisFrame = down && !s_isDown;
		s_upThisFrame = !down && s_isDown;
		s_isDown = down;

		if (down)
		{
			s_position = Input.mousePosition;
		}
		if (s_downThisFrame)
		{
			s_downPosition = s_position;
			s_downTime = Time.time;
		}
		if (down || s_upThisFrame)
		{
			s_touchTime = Time.time - s_downTime;
		}
	}

	public static bool TouchIsDown
	{
		get { Refresh(); return s_isDown; }
	}

	// for FixedUpdate: the button as it is now, not as the frame saw it
	public static bool TouchIsDownFixed
	{
		get { return Input.GetMouseButton(0); }
	}

	public static bool TouchDownThisFrame
	{
		get { Refresh(); return s_downThisFrame; }
	}

	public static bool TouchUpThisFrame
	{
		get { Refresh(); return s_upThisFrame; }
	}

	public static Vector2 TouchPosition
	{
		get { Refresh(); return s_position; }
	}

	// seconds since the touch went down, or how long the last touch lasted
	public static float TouchTime
	{
		get { Refresh(); return s_touchTime; }
	}

	public static Vector2 DistanceMoved
	{
		get { Refresh(); return (s_position - s_downPosition) / Screen.height; }
	}

	public static int NumOfTouches
	{
		get { Refresh(); return s_isDown ? 1 : 0; }
	}
}

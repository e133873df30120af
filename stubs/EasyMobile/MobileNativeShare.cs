// Stand-in for Easy Mobile's MobileNativeShare (EasyMobile), the native share sheet: it records what is shared.
using System.Collections.Generic;

namespace EasyMobile
{
	public static class MobileNativeShare
	{
		public class SharedScreenshot
		{
			public int startX, startY, width, height;
			public string filename, message, subject;
		}

		// Every screenshot share asked for, in order; a test may read or clear it.
		public static readonly List<SharedScreenshot> Shared = new List<SharedScreenshot>();

		// There is no screen to capture, so no image file is written and no path is returned.
		public static string ShareScreenshot(int startX, int startY, int width, int height, string filename, string message = "", string subject = "")
		{
			Shared.Add(new SharedScreenshot { startX = startX, startY = startY, width = width, height = height, filename = filename, message = message, subject = subject });
			return null;
		}
	}
}

using System.Collections.Generic;

namespace UnityEngine.UI
{
	internal static class SetPropertyUtility
	{
		// Sets the value if it differs; true when it changed
		public static bool SetStruct<T>(ref T currentValue, T newValue) where T : struct
		{
			if (EqualityComparer<T>.Default.Equals(currentValue, newValue))
				return false;

			currentValue = newValue;
			return true;
		}
	}
}

using System.Runtime.InteropServices;

namespace Lormetra.Mcp.Revit
{
	internal static class KeyboardState
	{
		[DllImport("user32.dll")]
		private static extern short GetAsyncKeyState(int virtualKey);

		private const int VkShift = 0x10;

		/// <summary>The high bit of GetAsyncKeyState is set while the key is down.</summary>
		public static bool IsShiftDown()
		{
			return (GetAsyncKeyState(VkShift) & 0x8000) != 0;
		}
	}
}

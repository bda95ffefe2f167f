using System;
using System.Runtime.InteropServices;

namespace VirtualPhotoOrganizer.Util
{
	using uint32 = System.UInt32;

	///<summary>
	///Windows API constants and methods
	///</summary>
	internal class WinAPI
	{
		/// <summary>
		/// Message identifiers for horizontal and vertical scroll notifications, passed as the
		/// message argument of SendMessage.
		/// </summary>
		public const uint32 WM_HSCROLL = 0x0114;
		public const uint32 WM_VSCROLL = 0x0115;
		/// <summary>
		/// Mask bit for ScrollInfo.fMask that selects the nPos field for GetScrollInfo and
		/// SetScrollInfo.
		/// </summary>
		public const uint32 SIF_POS = 0x0004;
		public const uint32 MB_ICONEXCLAMATION = 0x00000030;
		public const uint32 MB_OK = 0x00000000;

		/// <summary>SendMessage Function</summary>
		[DllImport("User32.dll")]
		public static extern int SendMessage( /* use full functions signature, it's easier than you can think*/
			IntPtr hwnd, // handle to destination window 
			uint32 message, // message 
			int wparam, // first message parameter 
			int lparam// second message parameter 
			);

		/// <summary>GetScrollInfo Function</summary>
		[DllImport("User32.dll")]
		public static extern bool GetScrollInfo(
			IntPtr hwnd,     // handle to window with scroll bar 
			int fnBar,      // scroll bar flag 
			ref ScrollInfo lpsi   // scroll parameters 
			);

		/// <summary>SetScrollInfo Function</summary>
		[DllImport("User32.dll")]
		public static extern int SetScrollInfo(
			IntPtr hwnd,     // handle to window 
			int fnBar,      // scroll bar flag 
			ref ScrollInfo lpsi,  // scroll parameters 
			bool fRedraw     // redraw flag 
			);

		/// <summary>ScrollInfo structure.</summary>
		public struct ScrollInfo
		{
			/// <summary>
			/// The layout must match the native structure field for field; cbSize has to be set to
			/// the structure size before any call.
			/// </summary>
			public uint32 cbSize;
			public uint32 fMask;
			public int nMin;
			public int nMax;
			public uint32 nPage;
			public int nPos;
			public int nTrackPos;
		}

		/// <summary>MessageBeep Function</summary>
		[DllImport("User32.dll")]
		public static extern bool MessageBeep(
			uint32 beepType   // sound type 
			);
	}
}

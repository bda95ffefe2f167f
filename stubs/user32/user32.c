/*
 * Stand-in for the Windows library User32.dll, built as libUser32.so beside the organizer
 * (Mono looks for "libUser32.so" when code imports "User32.dll"). It holds only the functions
 * of WinAPI.cs that the program calls: MessageBeep. There is no system beep here, so it only
 * reports success, as Windows does.
 */

int MessageBeep(unsigned int type)
{
	(void)type;
	return 1;
}

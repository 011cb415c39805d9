/*
 * Stand-in for Windows' user32.dll, which this machine lacks: Mono loads it as libuser32.so
 * for Wallpaper's DllImport. SystemParametersInfo prints what it was asked and reports
 * success; no desktop is changed.
 */
#include <stdio.h>

int SystemParametersInfo(int action, int param, const char *file, int flags)
{
	printf("SystemParametersInfo %d %s\n", action, file);
	fflush(stdout);
	return 1;
}

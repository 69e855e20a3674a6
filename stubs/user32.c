/* Stand-in for the two user32.dll calls of Program.HideConsole, built as libuser32.so beside the exe.
 * There is no console window here: FindWindow finds none, and ShowWindow has nothing to show or hide. */
#include <stddef.h>

void *FindWindow(const char *lpClassName, const char *lpWindowName)
{
    return NULL;
}

int ShowWindow(void *hWnd, unsigned int nCmdShow)
{
    return 0;
}

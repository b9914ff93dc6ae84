/* Stand-in for Windows' user32.dll on Linux: the two calls ehtray.exe makes.
   There are no windows to manage here, so each only returns success. */

int ShowWindow(void *hWnd, int nCmdShow)
{
    return 1;
}

int SetForegroundWindow(void *hWnd)
{
    return 1;
}

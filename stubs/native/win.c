/*
 * Stand-in for the two Windows calls LOGGDPR makes at its start, kernel32's GetConsoleWindow and
 * user32's ShowWindow: there is no console window to hide here.
 */
void *GetConsoleWindow(void)
{
    return 0;
}

int ShowWindow(void *hWnd, int nCmdShow)
{
    return 0;
}

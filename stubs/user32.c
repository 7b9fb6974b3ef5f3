/* Stand-in for Windows' user32.dll (the window drag of Form1 and Form2), built into
   libuser32.dll.so beside Update.exe, where Mono looks first. Both calls do nothing. */
int ReleaseCapture(void)
{
    return 1;
}

int SendMessage(void *hwnd, int msg, int wParam, int lParam)
{
    return 0;
}

/* Stand-in for the two Windows console calls of Native.cs (kernel32.dll and user32.dll):
   there is no console window here, so GetConsoleWindow answers none and ShowWindow does nothing. */
void *GetConsoleWindow(void) { return 0; }

int ShowWindow(void *window, int command) { return 0; }

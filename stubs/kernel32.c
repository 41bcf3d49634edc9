/* Stand-in for Windows' kernel32.dll, with the one call the launcher makes. A process here already
   writes to the terminal it was started from, so there is nothing to attach: it returns whether
   standard output is a terminal. */
#include <unistd.h>

int AttachConsole(int dwProcessId)
{
    (void)dwProcessId;
    return isatty(1);
}

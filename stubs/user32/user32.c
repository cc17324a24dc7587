/*
 * Stand-in for the Windows user32.dll window-focus entry points that
 * src/Wcf/SoftwareManager.cs P/Invokes (PopUpHideDialog): GetWindowThreadProcessId,
 * AttachThreadInput, SetForegroundWindow, BringWindowToTop, ShowWindow.
 * Under Mono on Linux there is no user32.dll; this small shared library answers those
 * calls plainly (no window manager is touched). Built by
 * stubs/WindowsAPICodePack/Microsoft.WindowsAPICodePack.csproj with
 *   cc -shared -fPIC -o libuser32.so user32.c
 * and found by Mono through the <dllmap> in src/ManageMySoftwareBL.dll.config.
 */
#define _GNU_SOURCE
#include <stdint.h>
#include <unistd.h>
#include <sys/syscall.h>

typedef void *HWND;
typedef int32_t BOOL;     /* Win32 BOOL: 4-byte int, marshalled to/from C# bool */
typedef uint32_t DWORD;

/* Thread id of the calling thread; stores the process id through lpdwProcessId. */
DWORD GetWindowThreadProcessId(HWND hWnd, DWORD *lpdwProcessId)
{
    if (hWnd == 0)
        return 0;
    if (lpdwProcessId != 0)
        *lpdwProcessId = (DWORD)getpid();
    return (DWORD)syscall(SYS_gettid);
}

/* Nothing to attach to: succeeds when both thread ids are non-zero and differ. */
BOOL AttachThreadInput(DWORD idAttach, DWORD idAttachTo, BOOL fAttach)
{
    (void)fAttach;
    return (idAttach != 0 && idAttachTo != 0 && idAttach != idAttachTo) ? 1 : 0;
}

BOOL SetForegroundWindow(HWND hWnd)
{
    return hWnd != 0 ? 1 : 0;
}

BOOL BringWindowToTop(HWND hWnd)
{
    return hWnd != 0 ? 1 : 0;
}

/* Returns whether the window was previously visible: this stand-in never knows, so 0. */
int ShowWindow(HWND hWnd, int nCmdShow)
{
    (void)hWnd;
    (void)nCmdShow;
    return 0;
}

/* ptymodem.c - LD_PRELOAD shim: lets modem-line ioctls succeed on a pseudo-terminal.
 *
 * Mono's SerialPort.Open() sets DTR/RTS; a pty has no modem lines, so the
 * real ioctl fails with ENOTTY ("Inappropriate ioctl for device").  For
 * TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC a failing call is turned into success
 * (TIOCMGET reports DSR, CTS and CD as set).  All other requests pass through.
 *
 * Build: gcc -shared -fPIC -O2 -o stubs/device/libptymodem.so stubs/device/ptymodem.c -ldl
 * Use:   LD_PRELOAD=/path/to/libptymodem.so mono Program.exe
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <sys/ioctl.h>

typedef int (*ioctl_fn)(int, unsigned long, ...);

int ioctl(int fd, unsigned long request, ...)
{
    static ioctl_fn real_ioctl;
    va_list ap;
    void *arg;
    int rc;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);

    if (!real_ioctl)
        real_ioctl = (ioctl_fn)dlsym(RTLD_NEXT, "ioctl");

    rc = real_ioctl(fd, request, arg);
    if (rc == -1 && (request == TIOCMGET || request == TIOCMSET ||
                     request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET && arg)
            *(int *)arg = TIOCM_DSR | TIOCM_CTS | TIOCM_CD;
        return 0;
    }
    return rc;
}

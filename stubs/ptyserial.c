/*
 * Stand-in for the modem lines of the board's USB serial adapter, which a pseudo-terminal lacks.
 * Mono's SerialPort sets RTS and DTR through the TIOCM* ioctls, which fail on the pseudo-terminal
 * of stubs/device.py ("Inappropriate ioctl for device"). Preloaded into mono (LD_PRELOAD), this
 * keeps the modem lines in memory when the terminal has none; every other ioctl passes through.
 * Build: cc -shared -fPIC -o stubs/ptyserial.so stubs/ptyserial.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

static int modem_lines;

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    va_start(args, request);
    int *arg = va_arg(args, int *);
    va_end(args);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");

    int result = real_ioctl(fd, request, arg);
    if (result == 0 || errno != ENOTTY)
        return result;
    switch (request) {
    case TIOCMGET: *arg = modem_lines; return 0;
    case TIOCMSET: modem_lines = *arg; return 0;
    case TIOCMBIS: modem_lines |= *arg; return 0;
    case TIOCMBIC: modem_lines &= ~*arg; return 0;
    default: return result;
    }
}

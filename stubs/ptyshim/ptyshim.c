/* Stand-in for a serial port's modem lines on a pseudo-terminal: an LD_PRELOAD shim.
 *
 * Mono's System.IO.Ports.SerialPort reads and sets the modem signals (DTR, RTS, CTS, DSR, CD)
 * with the ioctls TIOCMGET, TIOCMSET, TIOCMBIS and TIOCMBIC, which a pty refuses ("Inappropriate
 * ioctl for device"). On a pty (master or slave) this shim answers those four with success, keeps
 * the bits set on each descriptor and reports CTS, DSR and CD as always on, as a device holding the
 * other end of a null-modem cable would. Every other call goes to the real ioctl.
 *
 * A serial port takes in nothing while it is closed, but a pty keeps what the other end wrote meanwhile (say the
 * rest of a reply the program stopped reading before it closed the port): opening a pty slave drops that input, so
 * the port opens with an empty receive buffer as a serial port would.
 *
 * Build: gcc -shared -fPIC -O2 -o libptyshim.so ptyshim.c -ldl
 * Use:   LD_PRELOAD=/path/to/libptyshim.so mono program.exe
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <fcntl.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>
#include <termios.h>

#define MAX_FDS 1024

static int (*real_ioctl)(int, unsigned long, ...);
static int lines[MAX_FDS];

/* Unix98 pty slaves have majors 136..143, the multiplexor /dev/ptmx is 5:2, masters 128..135. */
static int is_pty(int fd)
{
    struct stat st;
    if (fstat(fd, &st) != 0 || !S_ISCHR(st.st_mode))
        return 0;
    unsigned int ma = major(st.st_rdev);
    return (ma >= 128 && ma <= 143) || (ma == 5 && minor(st.st_rdev) == 2);
}

int ioctl(int fd, unsigned long request, ...)
{
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);

    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");

    if ((request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)
        && fd >= 0 && fd < MAX_FDS && arg != 0 && is_pty(fd))
    {
        int *bits = (int *)arg;
        switch (request)
        {
        case TIOCMGET: *bits = lines[fd] | TIOCM_CTS | TIOCM_DSR | TIOCM_CD; break;
        case TIOCMSET: lines[fd] = *bits & (TIOCM_DTR | TIOCM_RTS); break;
        case TIOCMBIS: lines[fd] |= *bits & (TIOCM_DTR | TIOCM_RTS); break;
        case TIOCMBIC: lines[fd] &= ~*bits; break;
        }
        return 0;
    }
    return real_ioctl(fd, request, arg);
}

/* A pty slave opened drops the input its other end wrote while it was closed. */
static int flush_if_pty_slave(int fd)
{
    struct stat st;
    if (fd >= 0 && fstat(fd, &st) == 0 && S_ISCHR(st.st_mode) && major(st.st_rdev) >= 136 && major(st.st_rdev) <= 143)
        tcflush(fd, TCIFLUSH);
    return fd;
}

int open(const char *path, int flags, ...)
{
    static int (*real_open)(const char *, int, ...);
    mode_t mode = 0;
    if (flags & (O_CREAT | O_TMPFILE)) { va_list ap; va_start(ap, flags); mode = va_arg(ap, mode_t); va_end(ap); }
    if (!real_open)
        real_open = (int (*)(const char *, int, ...))dlsym(RTLD_NEXT, "open");
    return flush_if_pty_slave(real_open(path, flags, mode));
}

int open64(const char *path, int flags, ...)
{
    static int (*real_open64)(const char *, int, ...);
    mode_t mode = 0;
    if (flags & (O_CREAT | O_TMPFILE)) { va_list ap; va_start(ap, flags); mode = va_arg(ap, mode_t); va_end(ap); }
    if (!real_open64)
        real_open64 = (int (*)(const char *, int, ...))dlsym(RTLD_NEXT, "open64");
    return flush_if_pty_slave(real_open64(path, flags, mode));
}

/*
 * Stand-in for the serial line's modem lines (LD_PRELOAD library).
 *
 * Mono's SerialPort sets DTR/RTS with TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC when it opens a port.
 * A pseudo-terminal has no modem lines, so those ioctls fail and the port cannot be opened. This
 * library answers them with success on a pty slave (/dev/pts/N) and keeps the line state per
 * process; every other ioctl goes to the C library unchanged.
 *
 * Build: gcc -shared -fPIC -o ptyline.so ptyline.c -ldl
 * Use:   LD_PRELOAD=/path/to/ptyline.so mono Program.exe
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>

static int lines = TIOCM_CTS | TIOCM_DSR | TIOCM_CAR;

/* Unix98 pty slaves have the major numbers 136 to 143. */
static int is_pty_slave(int fd)
{
	struct stat st;
	if (fstat(fd, &st) != 0 || !S_ISCHR(st.st_mode))
		return 0;
	return major(st.st_rdev) >= 136 && major(st.st_rdev) <= 143;
}

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real_ioctl)(int, unsigned long, ...);
	va_list ap;
	void *arg;

	va_start(ap, request);
	arg = va_arg(ap, void *);
	va_end(ap);
	if (!real_ioctl)
		real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");

	if ((request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)
	    && is_pty_slave(fd)) {
		int *bits = (int *)arg;
		switch (request) {
		case TIOCMGET: *bits = lines; break;
		case TIOCMSET: lines = *bits; break;
		case TIOCMBIS: lines |= *bits; break;
		case TIOCMBIC: lines &= ~*bits; break;
		}
		return 0;
	}
	return real_ioctl(fd, request, arg);
}

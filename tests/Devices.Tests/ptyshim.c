/* Test helper, preloaded into the test host: makes a Linux pseudo-terminal behave like a serial line to
   Mono's SerialPort. A pseudo-terminal has no modem lines, so TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC fail
   with ENOTTY and SerialPort.Open (which always sets DTR) refuses it; these are answered as if the lines
   were there. And a pseudo-terminal keeps written bytes until the other side reads them, where a serial
   line has sent them, so discarding the output queue (TCOFLUSH) would drop commands already "sent"; it
   is skipped there. Everything else is passed on unchanged. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <stdio.h>
#include <string.h>
#include <unistd.h>
#include <termios.h>
#include <sys/ioctl.h>

static int is_pty(int fd)
{
	char link[64], target[64];
	ssize_t n;

	snprintf(link, sizeof link, "/proc/self/fd/%d", fd);
	n = readlink(link, target, sizeof target - 1);
	if (n <= 0)
		return 0;
	target[n] = 0;
	return strncmp(target, "/dev/pts/", 9) == 0;
}

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real)(int, unsigned long, ...);
	va_list ap;
	void *arg;
	int result;

	va_start(ap, request);
	arg = va_arg(ap, void *);
	va_end(ap);
	if (!real)
		real = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
	result = real(fd, request, arg);
	if (result == -1 && errno == ENOTTY &&
	    (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
		if (request == TIOCMGET)
			*(int *)arg = 0;
		return 0;
	}
	return result;
}

int tcflush(int fd, int queue)
{
	static int (*real)(int, int);

	if (!real)
		real = (int (*)(int, int))dlsym(RTLD_NEXT, "tcflush");
	if (is_pty(fd) && queue != TCIFLUSH)
		return queue == TCOFLUSH ? 0 : real(fd, TCIFLUSH);
	return real(fd, queue);
}

/* Stands in for the camera's native driver DLL (OrcaFlash4.0LT.dll, imported by Valtara.OrcaFlash4LT Interop.cs): the
   entry points Interop declares, for a 2048x2048 16-bit sensor. Capture writes each exposure as the
   driver does, a raw file <capture path>/Frame.<n> (n from 0; rows of little-endian 16-bit pixels,
   binned size), created when its exposure starts and written when the exposure time is over. The
   pixels are computed: a dark level that grows with the frame number plus a bright disc in the
   middle of the sensor. Built as libOrcaFlash4.0LT.so, the name Mono looks for. */
#include <errno.h>
#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define SENSOR 2048

static char capture_path[1024] = ".";
static int bin_x = 1, bin_y = 1, opened, initialized;
static volatile int aborting;

int Initialize(void) { initialized = 1; return 0; }
int Terminate(void) { initialized = 0; return 0; }
int Open(void) { if (!initialized) return -1; opened = 1; return 0; }
int Close(void) { opened = 0; return 0; }
int GetStatus(void) { return opened ? 2 : 1; }

void GetModelInfo(int id, char *buffer, int size)
{
	/* by the low bits of Valtara.OrcaFlash4LT's ModelInfoIDs: API version, bus, camera ID, vendor, model, versions */
	static const char *info[] = { "4.0", "Stand-in", "S/N: 000000", "Valtara", "OrcaFlash4.0LT", "1.0", "1.0", "1.0" };
	snprintf(buffer, size, "%s", info[(unsigned)id % 8]);
}

int GetCaptureWidth(void) { return SENSOR / bin_x; }
int GetCaptureHeight(void) { return SENSOR / bin_y; }
void SetCapturePath(const char *path) { snprintf(capture_path, sizeof capture_path, "%s", path); }
void SetCaptureBinning(int x, int y) { if (x > 0 && y > 0) { bin_x = x; bin_y = y; } }
void SetCaptureFrameJitterFix(int on) { (void)on; }
void SetCaptureBinningInHardware(int on) { (void)on; }
void SetCaptureReadoutSpeedIsFast(int on) { (void)on; }
void SetCaptureRollingshutter(int on) { (void)on; }
double GetTemperature(void) { return -10.0; }
int Abort(void) { aborting = 1; return 0; }

int Capture(double exposure, int count)
{
	int width = SENSOR / bin_x, height = SENSOR / bin_y;
	unsigned short *row = malloc(width * sizeof *row);
	struct timespec wait = { (time_t)exposure, (long)((exposure - (time_t)exposure) * 1e9) }, left;
	char name[1100];
	int n, x, y;

	if (!opened || !row)
		return -4;
	aborting = 0;
	for (n = 0; n < count && !aborting; n++) {
		FILE *file;
		size_t length = strlen(capture_path);
		snprintf(name, sizeof name, "%s%sFrame.%d", capture_path,
			 length && (capture_path[length - 1] == '/' || capture_path[length - 1] == '\\') ? "" : "/", n);
		if (!(file = fopen(name, "wb"))) {
			free(row);
			return -4;
		}
		/* the frame's file is there from the start of its exposure, so Frame.n marks Frame.n-1 done;
		   the whole exposure time is taken, also when a signal (Mono's GC) interrupts the wait */
		left = wait;
		while (nanosleep(&left, &left) && errno == EINTR)
			;
		for (y = 0; y < height; y++) {
			for (x = 0; x < width; x++) {
				double dx = (x + 0.5) * bin_x - SENSOR / 2, dy = (y + 0.5) * bin_y - SENSOR / 2;
				row[x] = (unsigned short)(100 + 10 * n + (dx * dx + dy * dy < 256.0 * 256.0 ? 40000 : 0));
			}
			fwrite(row, sizeof *row, width, file);
		}
		fclose(file);
	}
	free(row);
	return aborting ? 1 : 0;
}

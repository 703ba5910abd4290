/*
 * Stand-in for the hidapi C library and for the hardware behind it: a simulated wheel base with its
 * main (0xFF00/1), joystick (1/4) and gamepad (1/5) interfaces, plus the stand-alone USB shifter
 * and handbrake (unplugged until a test plugs them in). Only the hidapi calls the project makes are
 * here. The base speaks the protocol of the SDK:
 *   01 81 02            state reply, from the state this device holds
 *   01 41 E0 <sub> ...  a settings block, kept; 01 81 E0 <sub> ... answers with what it keeps
 *   01 FD 0B            starts streaming the main interface's raw input report (01 21 11 ...)
 *   01 FE 01            re-enumerates under the boot PID (application PID - 1)
 *   boot mode           erase, 63-byte chunks and completion are acknowledged; 01 83 00 runs the
 *                       application again under the application PID
 * Every report written is appended as hex to the file named by HIDAPI_STUB_LOG, if set.
 * HIDAPI_STUB_VID / HIDAPI_STUB_PID / HIDAPI_STUB_RELEASE (hex) set the base's identity.
 * Tests drive the hardware side with hidsim_set_input and hidsim_set_plugged.
 */
#include <errno.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <wchar.h>

#define REPORT 64
#define QUEUE 64
#define BLOCKS 32
#define STREAM_MS 10

struct hid_device_info {
	char *path;
	unsigned short vendor_id;
	unsigned short product_id;
	wchar_t *serial_number;
	unsigned short release_number;
	wchar_t *manufacturer_string;
	wchar_t *product_string;
	unsigned short usage_page;
	unsigned short usage;
	int interface_number;
	struct hid_device_info *next;
};

struct iface {
	unsigned short usage_page, usage;
	unsigned char input[REPORT];
	int input_len;
	int streaming;
	unsigned char queue[QUEUE][REPORT];
	int head, count;
};

struct device {
	unsigned short vid, pid, release;
	int plugged, boot, generation, ifaces;
	struct iface iface[3];
};

typedef struct hid_device_ {
	int dev, iface, generation;
} hid_device;

enum { BASE, SHIFTER, HANDBRAKE, DEVICES };

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t changed = PTHREAD_COND_INITIALIZER;
static struct device devices[DEVICES];
static int initialized;

/* Settings blocks, keyed by sub-command and, for lighting and handbrake, the bytes that select. */
static struct { unsigned char key[3]; unsigned char data[REPORT]; } blocks[BLOCKS];
static int block_count;
static unsigned char state[REPORT];

static unsigned short env_hex(const char *name, unsigned short fallback)
{
	const char *v = getenv(name);
	return v && *v ? (unsigned short)strtoul(v, NULL, 16) : fallback;
}

static void put16(unsigned char *p, int v)
{
	p[0] = v & 0xFF;
	p[1] = (v >> 8) & 0xFF;
}

static void setup(void)
{
	struct device *d;
	if (initialized)
		return;
	initialized = 1;

	d = &devices[BASE];
	d->vid = env_hex("HIDAPI_STUB_VID", 0x36E6);
	d->pid = env_hex("HIDAPI_STUB_PID", 0x400F);
	d->release = env_hex("HIDAPI_STUB_RELEASE", 0x0105);
	d->plugged = 1;
	d->ifaces = 3;
	d->iface[0].usage_page = 0xFF00; d->iface[0].usage = 1;
	d->iface[1].usage_page = 1; d->iface[1].usage = 4;
	d->iface[2].usage_page = 1; d->iface[2].usage = 5;
	d->iface[0].input[0] = 0x01; d->iface[0].input[1] = 0x21; d->iface[0].input[2] = 0x11;
	d->iface[0].input_len = REPORT;
	d->iface[1].input[0] = 0x01; d->iface[1].input_len = REPORT; d->iface[1].streaming = 1;
	d->iface[2].input[0] = 0x01; d->iface[2].input_len = REPORT; d->iface[2].streaming = 1;
	d->iface[2].input[18] = d->iface[2].input[20] = d->iface[2].input[22] = d->iface[2].input[24] = 128;

	d = &devices[SHIFTER];
	d->vid = 0x11FF; d->pid = 0x9003; d->release = 0x0100; d->ifaces = 1;
	d->iface[0].usage_page = 1; d->iface[0].usage = 5;
	d->iface[0].input[0] = 0x01; d->iface[0].input_len = 7; d->iface[0].streaming = 1;

	d = &devices[HANDBRAKE];
	d->vid = 0x11FF; d->pid = 0xA701; d->release = 0x0100; d->ifaces = 1;
	d->iface[0].usage_page = 1; d->iface[0].usage = 4;
	d->iface[0].input[0] = 0x01; d->iface[0].input_len = 7; d->iface[0].streaming = 1;

	/* The base's state: firmware 1.5, pedals 1.2 (PID 0x1001), handbrake 1.1 (PID 0xA701),
	 * wheel 1.3 (PID 0xA109), 35 degrees, wireless chip 1.4, 10 RPM and 12 button lamps. */
	state[0] = 0x01; state[1] = 0x81; state[2] = 0x02;
	state[3] = devices[BASE].release & 0xFF; state[4] = devices[BASE].release >> 8;
	state[5] = 1; put16(state + 7, 0x1001); state[9] = 2; state[10] = 1;
	state[17] = 1; put16(state + 18, 0xA701); state[20] = 1; state[21] = 1;
	state[22] = 1; put16(state + 23, 0xA109); state[25] = 3; state[26] = 1;
	state[32] = 35; state[33] = 4; state[34] = 1;
	state[35] = 10; state[36] = 12; state[37] = 0;
	/* a shifter on the base: connected, state 1, PID 0x9003, version 1.0 */
	state[11] = 1; state[12] = 1; put16(state + 13, 0x9003); state[15] = 0; state[16] = 1;
}

static void log_report(const unsigned char *data, size_t length)
{
	const char *path = getenv("HIDAPI_STUB_LOG");
	FILE *f;
	size_t i;
	if (!path || !*path || !(f = fopen(path, "a")))
		return;
	for (i = 0; i < length; i++)
		fprintf(f, "%02X", data[i]);
	fputc('\n', f);
	fclose(f);
}

/* The device leaves the bus and comes back: open handles go stale, pending replies are lost and the
 * base's raw input report waits for 01 FD 0B again. */
static void reenumerate(struct device *d)
{
	int j;
	d->generation++;
	for (j = 0; j < d->ifaces; j++)
		d->iface[j].count = 0;
	if (d == &devices[BASE])
		d->iface[0].streaming = 0;
	pthread_cond_broadcast(&changed);
}

static void reply(struct iface *in, const unsigned char *data)
{
	if (in->count == QUEUE)
		return;
	memcpy(in->queue[(in->head + in->count) % QUEUE], data, REPORT);
	in->count++;
	pthread_cond_broadcast(&changed);
}

/* The settings block a request selects, made from the device's starting values when first asked. */
static unsigned char *block(const unsigned char *req)
{
	unsigned char key[3] = { req[3], 0, 0 };
	unsigned char *b;
	int i;
	if (req[3] == 0x05 || req[3] == 0x0D)
		key[1] = req[4];
	if (req[3] == 0x05)
		key[2] = req[5];
	for (i = 0; i < block_count; i++)
		if (!memcmp(blocks[i].key, key, 3))
			return blocks[i].data;
	if (block_count == BLOCKS)
		return NULL;
	memcpy(blocks[block_count].key, key, 3);
	b = blocks[block_count++].data;
	memset(b, 0, REPORT);
	b[0] = 0x01; b[1] = 0x81; b[2] = 0xE0; b[3] = req[3];
	switch (req[3]) {
	case 0x09: /* 900 degrees, gains and limits */
		put16(b + 4, 900);
		b[6] = 100; b[7] = 50; b[8] = 50; b[9] = 50; b[10] = 100; b[11] = 80; b[12] = 100;
		b[13] = 20; b[14] = 20; b[15] = 0; b[16] = 10; b[17] = 0; b[18] = 100; b[19] = 1;
		break;
	case 0x04: /* linear curves, clutch paddle mode 0, bite point 50 */
		for (i = 0; i < 4; i++) {
			put16(b + 4 + 4 * i, i * 33); put16(b + 6 + 4 * i, i * 33);
			put16(b + 20 + 4 * i, i * 33); put16(b + 22 + 4 * i, i * 33);
			put16(b + 36 + 4 * i, i * 33); put16(b + 38 + 4 * i, i * 33);
		}
		b[53] = 50;
		break;
	case 0x05: /* one packet of white lamps at 80% brightness */
		b[4] = key[1]; b[5] = key[2]; b[6] = 1; b[7] = 1;
		b[8] = key[1] ? state[36] : state[35];
		b[9] = 80;
		for (i = 0; i < b[8] * 3 && 10 + i < REPORT; i++)
			b[10 + i] = 0xFF;
		break;
	case 0x06: /* ten thresholds from 50% to 95%, threshold 90, static mode */
		b[5] = 10; b[6] = 90 << 1;
		for (i = 0; i < 10; i++)
			b[7 + i] = 50 + 5 * i;
		break;
	case 0x0D: /* mode 0, threshold 50 / linear curve over 0..65535, not inverted */
		b[4] = key[1];
		if (key[1] == 0) {
			b[6] = 50;
		} else {
			for (i = 0; i < 4; i++) {
				put16(b + 5 + 4 * i, i * 21845); put16(b + 7 + 4 * i, i * 21845);
			}
		}
		break;
	}
	return b;
}

static void handle(struct device *d, struct iface *in, const unsigned char *data, size_t length)
{
	unsigned char r[REPORT] = { 0 };
	unsigned char *b;
	if (length < 3 || data[0] != 0x01)
		return;
	memcpy(r, data, length < REPORT ? length : REPORT);
	if (d->boot) {
		/* erase 01 <E> 00, chunk 01 <W> 38 <index> <payload>, complete 01 <C> 00: each acknowledged */
		reply(in, r);
		if (data[1] == 0x83 && data[2] == 0x00) {
			d->boot = 0;
			reenumerate(d);
		}
		return;
	}
	if (data[1] == 0x81 && data[2] == 0x02) {
		reply(in, state);
	} else if (data[1] == 0x81 && data[2] == 0xE0 && length >= 4) {
		if ((b = block(r)))
			reply(in, b);
	} else if (data[1] == 0x41 && data[2] == 0xE0 && length >= 6) {
		if ((b = block(r))) {
			memcpy(b + 3, r + 3, REPORT - 3);
			if (r[3] == 0x05 && b[4] == 1)
				state[37] = b[5];
		}
	} else if (data[1] == 0xFD && data[2] == 0x0B) {
		in->streaming = 1;
		pthread_cond_broadcast(&changed);
	} else if (data[1] == 0xFE && data[2] == 0x01) {
		d->boot = 1;
		reenumerate(d);
	}
}

static int alive(hid_device *dev)
{
	struct device *d = &devices[dev->dev];
	return d->plugged && d->generation == dev->generation;
}

int hid_init(void)
{
	pthread_mutex_lock(&lock);
	setup();
	pthread_mutex_unlock(&lock);
	return 0;
}

int hid_exit(void)
{
	return 0;
}

struct hid_device_info *hid_enumerate(unsigned short vendor_id, unsigned short product_id)
{
	struct hid_device_info *first = NULL, **last = &first;
	int i, j;
	pthread_mutex_lock(&lock);
	setup();
	for (i = 0; i < DEVICES; i++) {
		struct device *d = &devices[i];
		unsigned short pid = d->boot ? d->pid - 1 : d->pid;
		if (!d->plugged || (vendor_id && vendor_id != d->vid) || (product_id && product_id != pid))
			continue;
		/* a base in boot mode shows only its main interface */
		for (j = 0; j < (d->boot ? 1 : d->ifaces); j++) {
			struct hid_device_info *info = calloc(1, sizeof *info);
			char path[64];
			snprintf(path, sizeof path, "sim:%d:%d:%d", i, j, d->generation);
			info->path = strdup(path);
			info->vendor_id = d->vid;
			info->product_id = pid;
			info->release_number = d->release;
			info->usage_page = d->iface[j].usage_page;
			info->usage = d->iface[j].usage;
			info->interface_number = j;
			*last = info;
			last = &info->next;
		}
	}
	pthread_mutex_unlock(&lock);
	return first;
}

void hid_free_enumeration(struct hid_device_info *devs)
{
	while (devs) {
		struct hid_device_info *next = devs->next;
		free(devs->path);
		free(devs);
		devs = next;
	}
}

hid_device *hid_open_path(const char *path)
{
	hid_device *dev = NULL;
	int i, j, generation;
	if (!path || sscanf(path, "sim:%d:%d:%d", &i, &j, &generation) != 3 || i < 0 || i >= DEVICES)
		return NULL;
	pthread_mutex_lock(&lock);
	setup();
	if (j >= 0 && j < devices[i].ifaces && devices[i].plugged && devices[i].generation == generation) {
		dev = calloc(1, sizeof *dev);
		dev->dev = i;
		dev->iface = j;
		dev->generation = generation;
	}
	pthread_mutex_unlock(&lock);
	return dev;
}

void hid_close(hid_device *dev)
{
	free(dev);
}

int hid_write(hid_device *dev, const unsigned char *data, size_t length)
{
	int result = -1;
	pthread_mutex_lock(&lock);
	if (dev && alive(dev)) {
		log_report(data, length);
		handle(&devices[dev->dev], &devices[dev->dev].iface[dev->iface], data, length);
		result = (int)length;
	}
	pthread_mutex_unlock(&lock);
	return result;
}

static void deadline(struct timespec *ts, int ms)
{
	clock_gettime(CLOCK_REALTIME, ts);
	ts->tv_sec += ms / 1000;
	ts->tv_nsec += (long)(ms % 1000) * 1000000L;
	if (ts->tv_nsec >= 1000000000L) {
		ts->tv_sec++;
		ts->tv_nsec -= 1000000000L;
	}
}

/* A queued reply comes first; else a streaming interface sends its input report every STREAM_MS. */
int hid_read_timeout(hid_device *dev, unsigned char *data, size_t length, int milliseconds)
{
	struct timespec until, tick;
	struct iface *in;
	int result = 0;
	if (!dev)
		return -1;
	pthread_mutex_lock(&lock);
	in = &devices[dev->dev].iface[dev->iface];
	deadline(&until, milliseconds < 0 ? 1000000000 : milliseconds);
	for (;;) {
		if (!alive(dev)) {
			result = -1;
			break;
		}
		if (in->count) {
			result = length < REPORT ? (int)length : REPORT;
			memcpy(data, in->queue[in->head], result);
			in->head = (in->head + 1) % QUEUE;
			in->count--;
			break;
		}
		if (in->streaming) {
			deadline(&tick, STREAM_MS);
			if (pthread_cond_timedwait(&changed, &lock, &tick) == ETIMEDOUT && alive(dev) && !in->count) {
				result = (size_t)in->input_len < length ? in->input_len : (int)length;
				memcpy(data, in->input, result);
				break;
			}
		} else if (pthread_cond_timedwait(&changed, &lock, &until) == ETIMEDOUT && !in->count) {
			break;
		}
	}
	pthread_mutex_unlock(&lock);
	return result;
}

/* The hardware side, for tests: set an interface's input report; plug a device in or out. */
void hidsim_set_input(int device, int iface, const unsigned char *data, int length)
{
	pthread_mutex_lock(&lock);
	setup();
	if (device >= 0 && device < DEVICES && iface >= 0 && iface < devices[device].ifaces) {
		struct iface *in = &devices[device].iface[iface];
		in->input_len = length < REPORT ? length : REPORT;
		memcpy(in->input, data, in->input_len);
	}
	pthread_mutex_unlock(&lock);
}

void hidsim_set_plugged(int device, int plugged)
{
	pthread_mutex_lock(&lock);
	setup();
	if (device >= 0 && device < DEVICES && devices[device].plugged != plugged) {
		devices[device].plugged = plugged;
		devices[device].boot = 0;
		reenumerate(&devices[device]);
	}
	pthread_mutex_unlock(&lock);
}

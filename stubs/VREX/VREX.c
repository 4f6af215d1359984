/* Stand-in for the eye tracker's driver VREX, with no device: gaze frames come from the file named
 * by VREX_FRAMES. The callbacks are PluginParams' delegates; a C# bool crosses as a 4-byte int. */
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef void (*calibration_cb)(int, float, float, float);
typedef void (*gaze_cb)(int, float, float, double);
typedef void (*raw_gaze_cb)(int, float, float, float, float, float, float, double);
typedef void (*stream_cb)(int);

/* Calibration: the region's centre, then four points of its edge */
static float targets[5][2];
static int has_region, in_session, total, collected, saved;
static calibration_cb calibration[2];

static void set_targets(const float *points) {
	memcpy(targets, points, sizeof targets);
	has_region = 1;
}

static void send_calibration(int finished, float progress, float x, float y) {
	calibration[0](finished, progress, x, y);
	calibration[1](finished, progress, x, y);
}

void set_calibration_region_circle(float center_x, float center_y, float radius) {
	set_targets((float[]){center_x, center_y, center_x + radius, center_y, center_x, center_y + radius,
		center_x - radius, center_y, center_x, center_y - radius});
}

void set_calibration_region_rect(float min_x, float min_y, float max_x, float max_y) {
	set_targets((float[]){(min_x + max_x) / 2, (min_y + max_y) / 2, min_x, min_y, max_x, min_y, max_x, max_y, min_x, max_y});
}

int start_calibration_set_type_both_eyes(calibration_cb left, calibration_cb right, int calibration_type) {
	if (!has_region || in_session || calibration_type < 1 || calibration_type > 5) return 0;
	calibration[0] = left;
	calibration[1] = right;
	in_session = 1;
	total = calibration_type;
	collected = 0;
	send_calibration(0, 0, targets[0][0], targets[0][1]);
	return 1;
}

int start_calibration_both_eyes(calibration_cb left, calibration_cb right) {
	return start_calibration_set_type_both_eyes(left, right, 5);
}

int collect_next_calibration_point(void) {
	if (!in_session) return 0;
	if (++collected < total) {
		send_calibration(0, (float)collected / total, targets[collected][0], targets[collected][1]);
	} else {
		in_session = 0;
		saved++;
		send_calibration(1, 1, -888, -888);
	}
	return 1;
}

int stop_calibration(void) {
	if (!in_session) return 0;
	in_session = 0;
	send_calibration(0, (float)collected / total, -888, -888);
	return 1;
}

int load_calibration(int index) { return index >= 0 && index < saved; }

/* Gaze: a frame holds 9 values an eye, as the README says */
static gaze_cb gaze[2];
static raw_gaze_cb raw_gaze[2];
static stream_cb stream;
static FILE *frames;
static float frame[18];
static int fps, tracking;
static volatile int stopping, streaming, eyelid_on, check_on;
static pthread_t player;

void set_gaze_callbacks(gaze_cb left_gaze, gaze_cb right_gaze, raw_gaze_cb left_raw_gaze, raw_gaze_cb right_raw_gaze, stream_cb on_stream) {
	gaze[0] = left_gaze;
	gaze[1] = right_gaze;
	raw_gaze[0] = left_raw_gaze;
	raw_gaze[1] = right_raw_gaze;
	stream = on_stream;
}

static int read_frame(void) {
	for (int i = 0; i < 18; i++)
		if (fscanf(frames, "%f", &frame[i]) != 1) return 0;
	return 1;
}

static void *play(void *unused) {
	for (int n = 0; ; n++) {
		double frame_time = (double)n / fps;
		for (int eye = 0; eye < 2; eye++) {
			float *v = frame + 9 * eye;
			gaze[eye](v[0] != 0, v[1], v[2], frame_time);
			raw_gaze[eye](v[0] != 0, v[3], v[4], v[5], v[6], v[7], eyelid_on ? v[8] : -1, frame_time);
		}
		if (check_on) stream(1);
		usleep(1000000 / fps);
		if (stopping || !read_frame()) break;
	}
	streaming = 0;
	if (check_on) stream(0);
	fclose(frames);
	return unused;
}

int start_tracking_fps(int rate) {
	const char *path = getenv("VREX_FRAMES");
	if (tracking || rate < 1 || !path || !(frames = fopen(path, "r"))) return 0;
	if (!read_frame()) {
		fclose(frames);
		return 0;
	}
	fps = rate;
	tracking = streaming = 1;
	stopping = 0;
	pthread_create(&player, NULL, play, NULL);
	return 1;
}

int start_tracking(void) { return start_tracking_fps(30); }

int stop_tracking(void) {
	if (!tracking) return 0;
	stopping = 1;
	pthread_join(player, NULL);
	tracking = 0;
	return 1;
}

int start_stream_eyelid_distance(void) { return eyelid_on = 1; }
int stop_stream_eyelid_distance(void) { eyelid_on = 0; return 1; }
int start_stream_check(void) { return check_on = 1; }
int stop_stream_check(void) { check_on = 0; return 1; }
int check_stream_status(void) { return check_on && streaming; }

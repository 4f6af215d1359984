// A game script's part: calibrates, then tracks, printing every event and answer.
void show(string what, params object[] values) => Console.WriteLine(what + ": " + string.Join(" ", values));
// Returns the text after "name=" in the first argument that starts with it, or null when none
// does; "fps=60" gives "60".
string option(string name) => args.FirstOrDefault(arg => arg.StartsWith(name + "="))?.Substring(name.Length + 1);
// Every argument without '=' is parsed as a float into the region, so a non-numeric bare argument
// throws FormatException before anything starts.
float[] region = args.Where(arg => !arg.Contains('=')).Select(float.Parse).ToArray();
string targets = option("targets"), fps = option("fps");
var calibration = DLLImportCalibration.getInstance();
var client = VCGazeClient.getInstance();
bool calibrated = false;

// Builds a listener tagged with the eye's name; both eyes write the same flag, so whichever eye
// reports last decides whether the collection loop ends.
PluginParams.calibrationCallback calibrationListener(string eye) => (finished, progress, point_x, point_y) => {
	show(eye + " calibration", finished, progress, point_x, point_y);
	calibrated = finished;
};
calibration.setCalibrationCallback(calibrationListener("left"), calibrationListener("right"));
// Three values or four values pick the matching overload; any other count sets no region.
if (region.Length == 3) calibration.setCalibrationRegion(region[0], region[1], region[2]);
if (region.Length == 4) calibration.setCalibrationRegion(region[0], region[1], region[2], region[3]);
// When startCalibration returns false, the loop below never runs and the program goes straight on
// to loading calibration 0.
bool started = targets == null ? calibration.startCalibration() : calibration.startCalibration(int.Parse(targets));
show("startCalibration", started);
while (started && !calibrated) calibration.collectNextCalibrationPoint();
show("loadCalibration(0)", client.loadCalibration(0));

PluginParams.gazeCallback gazeListener(string eye) => (found, gaze_x, gaze_y, frame_time) => show(eye + " gaze", found, gaze_x, gaze_y, frame_time);
client.setGazeCallback(gazeListener("left"), gazeListener("right"));
// One raw gaze listener for both eyes: it hears the left eye, then the right.
client.setRawGazeCallback((found, pupil_size, pupil_x, pupil_y, glint_x, glint_y, eyelid_distance, frame_time) =>
	show("raw gaze", found, pupil_size, pupil_x, pupil_y, glint_x, glint_y, eyelid_distance, frame_time));
client.setStreamCheckCallback(streaming => show("stream", streaming));
show("startStreamEyelidDistance, startStreamCheck", client.startStreamEyelidDistance(), client.startStreamCheck());
show("startTracking", fps == null ? client.startTracking() : client.startTracking(int.Parse(fps)));
// Spins with no timeout until the stream status turns false, so the program only reaches the stop
// calls after the stream has ended.
SpinWait.SpinUntil(() => !client.checkStreamStatus());
show("checkStreamStatus", client.checkStreamStatus());
// Stops in the reverse of the start order and prints all three results on one line.
show("stopTracking, stopStreamCheck, stopStreamEyelidDistance", client.stopTracking(), client.stopStreamCheck(), client.stopStreamEyelidDistance());

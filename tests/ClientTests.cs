/*
 * Checks the calibration and gaze singletons through xUnit, with parallel runs off because every
 * test shares the same instances and listener chains. CalibrationTests records each eye's
 * calibration reports as strings and compares them with expected sequences. Its static constructor
 * captures the result of a start with no region set, and of a load before any session, before any
 * test runs. GazeTests registers its own listeners, drives tracking through track, and compares
 * what it heard with the frame values.
 */
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class CalibrationTests {
	DLLImportCalibration calibration = DLLImportCalibration.getInstance();
	List<string> left = new List<string>(), right = new List<string>();

	static string start_with_no_region;
	static bool loaded_before_any_session;

	// Runs before this class's first test, while no region is set and no session has finished.
	static CalibrationTests() {
		// Console output is redirected so the failure message printed by the start lands in the
		// string, then restored for later output.
		var console = Console.Out;
		var log = new StringWriter();
		Console.SetOut(log);
		start_with_no_region = DLLImportCalibration.getInstance().startCalibration() + " " + log;
		Console.SetOut(console);
		loaded_before_any_session = VCGazeClient.getInstance().loadCalibration(0);
	}

	public CalibrationTests() {
		// xUnit creates a new instance for each test, so every test starts with empty lists.
		calibration.setCalibrationCallback(onLeft, onRight);
	}

	void onLeft(bool finished, float progress, float point_x, float point_y) {
		left.Add($"{finished} {progress} {point_x} {point_y}");
	}

	void onRight(bool finished, float progress, float point_x, float point_y) {
		right.Add($"{finished} {progress} {point_x} {point_y}");
	}

	[Fact]
	public void calibrationRegion_givesTargets_ignoredDuringASession() {
		// The three-value region gives the centre and then four points 0.25 away: 0.5 0.5, 0.75
		// 0.5, 0.5 0.75, 0.25 0.5, 0.5 0.25, with progress rising by 0.2.
		calibration.setCalibrationRegion(0.5f, 0.5f, 0.25f);
		calibration.startCalibration();
		for (int i = 0; i < 4; i++) calibration.collectNextCalibrationPoint();
		// This region set during a session is ignored, so the start(1) below still reports 0.5
		// 0.5.
		calibration.setCalibrationRegion(0, 1, 2, 3);
		calibration.stopCalibration();
		calibration.startCalibration(1);
		calibration.stopCalibration();
		// Set outside a session, (0,1,2,3) gives the centre 1 2 and then corners x 0 or 2 and y 1
		// or 3; the fifth collect finishes the session.
		calibration.setCalibrationRegion(0, 1, 2, 3);
		calibration.startCalibration();
		for (int i = 0; i < 5; i++) calibration.collectNextCalibrationPoint();
		Assert.Equal(new[] { "False 0 0.5 0.5", "False 0.2 0.75 0.5", "False 0.4 0.5 0.75", "False 0.6 0.25 0.5", "False 0.8 0.5 0.25", "False 0.8 -888 -888",
			"False 0 0.5 0.5", "False 0 -888 -888", "False 0 1 2", "False 0.2 0 1", "False 0.4 2 1", "False 0.6 2 3", "False 0.8 0 3", "True 1 -888 -888" }, left);
	}

	[Fact]
	public void calibrationSession_typedStart_refusals_listeners() {
		Assert.StartsWith("False Calibration Start Failed", start_with_no_region);
		calibration.setCalibrationCallback(onLeft, onRight);
		calibration.setCalibrationRegion(0.5f, 0.5f, 0.25f);
		// With this region, 0 and 6 targets are refused and 2 is accepted.
		Assert.False(calibration.startCalibration(0));
		Assert.False(calibration.startCalibration(6));
		Assert.True(calibration.startCalibration(2));
		Assert.False(calibration.startCalibration());
		calibration.collectNextCalibrationPoint();
		calibration.collectNextCalibrationPoint();
		// Two collects already finished the two-target session, so there is nothing left to stop.
		Assert.False(calibration.stopCalibration());
		calibration.removeCalibrationCallback(onLeft, onRight);
		Assert.True(calibration.startCalibration(1));
		Assert.True(calibration.stopCalibration());
		Assert.Equal(new[] { "False 0 0.5 0.5", "False 0.5 0.75 0.5", "True 1 -888 -888" }, left);
		Assert.Equal(left, right);
	}

	[Fact]
	public void loadCalibration_findsASavedSession() {
		Assert.False(loaded_before_any_session);
		calibration.setCalibrationRegion(0.5f, 0.5f, 0.25f);
		calibration.startCalibration(1);
		calibration.collectNextCalibrationPoint();
		Assert.True(VCGazeClient.getInstance().loadCalibration(0));
	}
}

// The frames of tests/frames.txt: both eyes found, then the left eye not found.
public class GazeTests {
	VCGazeClient client = VCGazeClient.getInstance();
	List<string> heard = new List<string>();

	void hear(params object[] values) {
		heard.Add(string.Join(" ", values));
	}

	void gaze(bool found, float gaze_x, float gaze_y, double frame_time) {
		hear(found, gaze_x, gaze_y, frame_time);
	}

	void rawGaze(bool found, float pupil_size, float pupil_x, float pupil_y, float glint_x, float glint_y, float eyelid_distance, double frame_time) {
		hear(found, pupil_size, pupil_x, pupil_y, glint_x, glint_y, eyelid_distance, frame_time);
	}

	// Plays the frames (at the default rate for fps 0) until `events` are heard; a second start or stop is refused.
	void track(int fps, int events) {
		Assert.True(fps == 0 ? client.startTracking() : client.startTracking(fps));
		Assert.False(client.startTracking());
		// The count is cumulative across track calls, so the second call waits for the running
		// total; a timeout after 5000 ms fails the test.
		Assert.True(SpinWait.SpinUntil(() => heard.Count == events, 5000));
		Assert.True(client.stopTracking());
		Assert.False(client.stopTracking());
	}

	[Fact]
	public void tracking_atTheDefaultOrAskedRate() {
		client.setGazeCallback(gaze, null);
		track(0, 2);
		track(50, 4);
		client.removeGazeCallback(gaze, null);
		// frame_time is the frame index divided by the rate: 1/30 by default and 1/50 = 0.02 at 50
		// fps.
		Assert.Equal(new[] { "True 1 2 0", $"False 0 0 {1 / 30.0}", "True 1 2 0", "False 0 0 0.02" }, heard);
	}

	[Fact]
	public void gazeCallbacks_bothFormsSetAndRemove() {
		// The one-argument form hears both eyes on every frame, left first: two frames give four
		// events.
		client.setGazeCallback(gaze);
		track(100, 4);
		client.removeGazeCallback(gaze);
		client.setGazeCallback(null, gaze);
		track(100, 6);
		client.removeGazeCallback(null, gaze);
		// Tracking after removal adds nothing, which the final list confirms.
		client.startTracking();
		client.stopTracking();
		Assert.Equal(new[] { "True 1 2 0", "True 9 8 0", "False 0 0 0.01", "True 2 3 0.01", "True 9 8 0", "True 2 3 0.01" }, heard);
	}

	[Fact]
	public void rawGazeCallbacks_bothFormsSetAndRemove() {
		client.setRawGazeCallback(rawGaze);
		track(100, 4);
		client.removeRawGazeCallback(rawGaze);
		client.setRawGazeCallback(null, rawGaze);
		track(100, 6);
		client.removeRawGazeCallback(null, rawGaze);
		client.startTracking();
		client.stopTracking();
		Assert.Equal(new[] { "True 3 4 5 6 7 -1 0", "True 7 6 5 4 3 -1 0", "False 0 0 0 0 0 -1 0.01", "True 4 5 6 7 8 -1 0.01",
			"True 7 6 5 4 3 -1 0", "True 4 5 6 7 8 -1 0.01" }, heard);
	}

	[Fact]
	public void eyelidStream_givesDistancesWhileOn() {
		client.setRawGazeCallback(null, rawGaze);
		Assert.True(client.startStreamEyelidDistance());
		track(100, 2);
		Assert.True(client.stopStreamEyelidDistance());
		track(100, 4);
		client.removeRawGazeCallback(null, rawGaze);
		// Field 6 is eyelid_distance; the right eye gives 2 and 9 while the stream is on, and -1
		// after it stops.
		Assert.Equal(new[] { "2", "9", "-1", "-1" }, heard.Select(raw_gaze => raw_gaze.Split(' ')[6]));
	}

	[Fact]
	public void streamCheck_hearsFramesThenTheEnd_whileOnAndSet() {
		// Records the streaming flag next to the status read inside the callback.
		PluginParams.streamCallback stream = streaming => hear(streaming, client.checkStreamStatus());
		client.setStreamCheckCallback(stream);
		Assert.True(client.startStreamCheck());
		track(100, 3);
		Assert.True(client.stopStreamCheck());
		client.startTracking();
		Assert.False(client.checkStreamStatus());
		client.stopTracking();
		client.startStreamCheck();
		client.removeStreamCheckCallback(stream);
		client.startTracking();
		client.stopTracking();
		client.stopStreamCheck();
		// Two frames and then the stream's end; nothing more is heard after the check stops or the
		// listener is removed.
		Assert.Equal(new[] { "True True", "True True", "False False" }, heard);
	}
}

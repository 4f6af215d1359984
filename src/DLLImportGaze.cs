/*
 * Wraps the VREX native library's gaze functions in one lazily built instance. The start, stop,
 * check and load methods each forward to a single extern call and return its bool unchanged. The
 * constructor hands five static dispatch delegates to set_gaze_callbacks once. Each time the
 * driver calls back, the matching dispatcher reads a multicast listener field on the instance and
 * invokes it, or logs a warning when that field is empty. The set and remove pairs edit those
 * listener fields per eye, so driver data travels from the dispatcher to whatever listener chain
 * is set at that moment.
 */
using System.Runtime.InteropServices;
using UnityEngine;

/**
 * Client Class for falcon Plugin - Gaze
 */
public class DLLImportGaze {

	// C++ DLL

	[DllImport("VREX", EntryPoint = "start_tracking")]
	private static extern bool startTrackingDLL();

	[DllImport("VREX", EntryPoint = "start_tracking_fps")]
	private static extern bool startTrackingDLL(int fps);

	[DllImport("VREX", EntryPoint = "stop_tracking")]
	private static extern bool stopTrackingDLL();

	[DllImport("VREX", EntryPoint = "start_stream_eyelid_distance")]
	private static extern bool startStreamEyelidDistanceDLL();

	[DllImport("VREX", EntryPoint = "stop_stream_eyelid_distance")]
	private static extern bool stopStreamEyelidDistanceDLL();

	[DllImport("VREX", EntryPoint = "start_stream_check")]
	private static extern bool startStreamCheckDLL();

	[DllImport("VREX", EntryPoint = "stop_stream_check")]
	private static extern bool stopStreamCheckDLL();

	[DllImport("VREX", EntryPoint = "check_stream_status")]
	private static extern bool checkStreamStatusDLL();

	[DllImport("VREX", EntryPoint = "load_calibration")]
	private static extern bool loadCalibrationDLL(int index);

	// SET native Callbacks, once
	[DllImport("VREX", EntryPoint = "set_gaze_callbacks")]
	private static extern void setGazeCallbacksDLL(PluginParams.gazeCallback left_gaze, PluginParams.gazeCallback right_gaze, PluginParams.rawGazeCallback left_raw_gaze, PluginParams.rawGazeCallback right_raw_gaze, PluginParams.streamCallback stream);

///////////////////////////////////////////////////////////////

	// singleton property
	private static DLLImportGaze instance;

	// Callbacks : native, held in fields so the driver's callback pointers stay valid
	private PluginParams.gazeCallback native_left_gaze = onLeftGaze;
	private PluginParams.gazeCallback native_right_gaze = onRightGaze;
	private PluginParams.rawGazeCallback native_left_raw_gaze = onLeftRawGaze;
	private PluginParams.rawGazeCallback native_right_raw_gaze = onRightRawGaze;
	private PluginParams.streamCallback native_stream = onStream;

	// Callbacks : listeners
	private PluginParams.gazeCallback gaze_left_callbacks;
	/// <summary>
	/// Each listener field is a multicast delegate that stays null while empty; += and -= replace
	/// the whole chain.
	/// </summary>
	private PluginParams.gazeCallback gaze_right_callbacks;
	private PluginParams.rawGazeCallback raw_gaze_left_callbacks;
	private PluginParams.rawGazeCallback raw_gaze_right_callbacks;
	private PluginParams.streamCallback stream_callbacks;

	// singleton : Constructor with No params
	private DLLImportGaze() {
		// Field initializers run before this body, so all five delegates passed here are already
		// set and stay reachable through the instance.
		setGazeCallbacksDLL(native_left_gaze, native_right_gaze, native_left_raw_gaze, native_right_raw_gaze, native_stream);
	}

	// Singleton : Get From Client
	public static DLLImportGaze getInstance() {
		// Only the first call constructs the instance, so set_gaze_callbacks is called once and
		// later calls share the same listener fields.
		if(instance == null) {
			instance = new DLLImportGaze();
		}
		return instance;
	}

	// Static entry points called by the native driver
	private static void onLeftGaze(bool found, float gaze_x, float gaze_y, double frame_time) {
		// The chain is copied to a local before the null check, so a listener removed between the
		// check and the call cannot cause a null invocation.
		var listeners = instance.gaze_left_callbacks;
		if (listeners != null) {
			// A multicast call runs every added listener in the order it was added.
			listeners(found, gaze_x, gaze_y, frame_time);
		} else {
			// With no listener set, this warning is logged for every frame the driver delivers.
			Debug.LogWarning("Gaze Callback is ignored...");
		}
	}

	private static void onRightGaze(bool found, float gaze_x, float gaze_y, double frame_time) {
		var listeners = instance.gaze_right_callbacks;
		if (listeners != null) {
			listeners(found, gaze_x, gaze_y, frame_time);
		} else {
			Debug.LogWarning("Gaze Callback is ignored...");
		}
	}

	private static void onLeftRawGaze(bool found, float pupil_size, float pupil_x, float pupil_y, float glint_x, float glint_y, float eyelid_distance, double frame_time) {
		var listeners = instance.raw_gaze_left_callbacks;
		if (listeners != null) {
			listeners(found, pupil_size, pupil_x, pupil_y, glint_x, glint_y, eyelid_distance, frame_time);
		} else {
			Debug.LogWarning("Raw Gaze Callback is ignored...");
		}
	}

	private static void onRightRawGaze(bool found, float pupil_size, float pupil_x, float pupil_y, float glint_x, float glint_y, float eyelid_distance, double frame_time) {
		var listeners = instance.raw_gaze_right_callbacks;
		if (listeners != null) {
			listeners(found, pupil_size, pupil_x, pupil_y, glint_x, glint_y, eyelid_distance, frame_time);
		} else {
			Debug.LogWarning("Raw Gaze Callback is ignored...");
		}
	}

	private static void onStream(bool streaming) {
		var listeners = instance.stream_callbacks;
		if (listeners != null) {
			listeners(streaming);
		} else {
			Debug.LogWarning("Stream Check Callback is ignored...");
		}
	}

	// Gaze Methods ==========================
	public bool startTracking() {
		return startTrackingDLL();
	}

	/// <summary>
	/// The fps value is passed through unchanged, so any range check happens in the native library.
	/// </summary>
	public bool startTracking(int fps) {
		return startTrackingDLL(fps);
	}

	public bool stopTracking() {
		return stopTrackingDLL();
	}

	public bool startStreamEyelidDistance() {
		return startStreamEyelidDistanceDLL();
	}

	public bool stopStreamEyelidDistance() {
		return stopStreamEyelidDistanceDLL();
	}

	public bool startStreamCheck() {
		return startStreamCheckDLL();
	}

	public bool stopStreamCheck() {
		return stopStreamCheckDLL();
	}

	/// <summary>
	/// The status comes straight from the native library, and the example program polls this until
	/// it reads false.
	/// </summary>
	public bool checkStreamStatus() {
		return checkStreamStatusDLL();
	}

	public bool loadCalibration(int index) {
		return loadCalibrationDLL(index);
	}

	// Gaze CB Methods ==========================
	public void setGazeCallback(PluginParams.gazeCallback left_call_back, PluginParams.gazeCallback right_call_back) {
		// Removing before adding keeps each listener registered at most once.
		gaze_left_callbacks -= left_call_back;
		gaze_left_callbacks += left_call_back;
		gaze_right_callbacks -= right_call_back;
		gaze_right_callbacks += right_call_back;
	}

	/// <summary>
	/// Removing a delegate that is not in the chain, or null, leaves that eye's chain as it was.
	/// </summary>
	public void removeGazeCallback(PluginParams.gazeCallback left_call_back, PluginParams.gazeCallback right_call_back) {
		gaze_left_callbacks -= left_call_back;
		gaze_right_callbacks -= right_call_back;
	}

	/// <summary>
	/// Passing null for one eye leaves that eye's chain unchanged, because combining with null
	/// returns the original chain.
	/// </summary>
	public void setRawGazeCallback(PluginParams.rawGazeCallback left_call_back, PluginParams.rawGazeCallback right_call_back) {
		raw_gaze_left_callbacks -= left_call_back;
		raw_gaze_left_callbacks += left_call_back;
		raw_gaze_right_callbacks -= right_call_back;
		raw_gaze_right_callbacks += right_call_back;
	}

	public void removeRawGazeCallback(PluginParams.rawGazeCallback left_call_back, PluginParams.rawGazeCallback right_call_back) {
		raw_gaze_left_callbacks -= left_call_back;
		raw_gaze_right_callbacks -= right_call_back;
	}

	/// <summary>
	/// A single chain serves the stream check, with no split by eye.
	/// </summary>
	public void setStreamCheckCallback(PluginParams.streamCallback call_back) {
		stream_callbacks -= call_back;
		stream_callbacks += call_back;
	}

	public void removeStreamCheckCallback(PluginParams.streamCallback call_back) {
		stream_callbacks -= call_back;
	}
}

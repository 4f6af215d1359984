/*
 * Wraps a native tracking library for Unity scripts through two lazily created singletons.
 * VCGazeClient forwards each gaze call unchanged to a DLLImportGaze instance fetched in its
 * constructor; when given a single delegate, it registers that delegate for both eyes.
 * DLLImportCalibration hands the native library its own per-eye relay delegates, and these pass
 * each calibration point on to the listeners registered through setCalibrationCallback. A
 * doing_calibration flag is set only after a native start reports success and is cleared only when
 * a relayed point has both coordinates equal to -888.0f. Region changes are sent only while that
 * flag is false.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

/**
 * Extra APIs for developer's test (not for public) 
 */
public class PluginParamsExtra {
	/// <summary>
	/// Signature for a per-frame callback carrying a found flag, unmapped x/y, pupil size and
	/// centre, glint position and the frame time.
	/// </summary>
	public delegate void unmapDataCallback(bool found, float umap_x, float umap_y, float pupil_size, float pupil_x, float pupil_y, float glint_x, float glint_y, double frame_time);
}

/**
 * Client Class for falcon Plugin 
 */
public class VCGazeClient {
	
	// singleton property (multi-thread issue : calling order [ clinet --> gaze --> calibration --> camera ])
	private static VCGazeClient instance;
	/// <summary>
	/// Static, but assigned only in the constructor, so it stays null until getInstance has run
	/// once; every forwarding method below dereferences it.
	/// </summary>
	private static DLLImportGaze pGaze;

	// singleton : Constructor with No params
	private VCGazeClient() {
		pGaze = DLLImportGaze.getInstance ();
	}

	// Singleton : Get From Client
	public static VCGazeClient getInstance() {
		// Created on the first call and reused afterwards; there is no locking, so the first call
		// decides when DLLImportGaze.getInstance runs.
		if (instance == null) {
			instance = new VCGazeClient();
		}
		return instance;
	}


	// API 3 - GAZE
	public bool startTracking() {
		return pGaze.startTracking ();
	}

	// API 3 - GAZE with FPS
	public bool startTracking(int fps) {
		return pGaze.startTracking (fps);
	}
	
	// API 4 - GAZE
	public bool stopTracking() {
		return pGaze.stopTracking ();
	}
	
	// API 5 - GAZE
	public bool startStreamEyelidDistance() {
		return pGaze.startStreamEyelidDistance ();
	}
	
	// API 6 - GAZE
	public bool stopStreamEyelidDistance() {
		return pGaze.stopStreamEyelidDistance ();
	}
	
	// API 7 - GAZE
	public bool startStreamCheck() {
		return pGaze.startStreamCheck ();
	}
	
	// API 8 - GAZE
	public bool stopStreamCheck() {
		return pGaze.stopStreamCheck ();
	}

	// API 9 - GAZE
	public bool checkStreamStatus() {
		return pGaze.checkStreamStatus ();
	}
	
	// API 10 - GAZE
	public bool loadCalibration(int index) {
		return pGaze.loadCalibration (index);
	}
	
	// API 12 - GAZE (Both eyes)
	public void setGazeCallback(PluginParams.gazeCallback call_back) {
		// The same delegate goes in both the left and right slots, so one handler receives both
		// eyes' samples.
		pGaze.setGazeCallback (call_back, call_back);
	}
	
	public void removeGazeCallback(PluginParams.gazeCallback call_back) {
		// Removal passes the delegate twice to mirror setGazeCallback; to undo the registration it
		// must be the same delegate that was set.
		pGaze.removeGazeCallback (call_back, call_back);
	}

	// API 13 - GAZE (Both eyes)
	public void setRawGazeCallback(PluginParams.rawGazeCallback call_back) {
		pGaze.setRawGazeCallback (call_back, call_back);
	}
	
	public void removeRawGazeCallback(PluginParams.rawGazeCallback call_back) {
		pGaze.removeRawGazeCallback (call_back, call_back);
	}

	// API 15 - GAZE (Both eyes)
	public void setStreamCheckCallback(PluginParams.streamCallback call_back) {
		// Stream-check callbacks take no per-eye split, so a single delegate is forwarded as is.
		pGaze.setStreamCheckCallback (call_back);
	}
	
	public void removeStreamCheckCallback(PluginParams.streamCallback call_back) {
		pGaze.removeStreamCheckCallback (call_back);
	}
	
	// API 12 (Dance of Dance)
	public void setGazeCallback(PluginParams.gazeCallback left_call_back, PluginParams.gazeCallback right_call_back) {
		// Separate handlers per eye; passing the same delegate twice is equivalent to the
		// single-argument overload.
		pGaze.setGazeCallback (left_call_back, right_call_back);
	}
	
	public void removeGazeCallback(PluginParams.gazeCallback left_call_back, PluginParams.gazeCallback right_call_back) {
		pGaze.removeGazeCallback (left_call_back, right_call_back);
	}
	
	// API 13 (Dance of Dance)
	public void setRawGazeCallback(PluginParams.rawGazeCallback left_call_back, PluginParams.rawGazeCallback right_call_back) {
		pGaze.setRawGazeCallback (left_call_back, right_call_back);
	}
	
	public void removeRawGazeCallback(PluginParams.rawGazeCallback left_call_back, PluginParams.rawGazeCallback right_call_back) {
		pGaze.removeRawGazeCallback (left_call_back, right_call_back);
	}
	
	
}

/**
 * Client Class for falcon Plugin - Calibration
 */
public class DLLImportCalibration {
	
	// C++ DLL
	
	// API 14 : SET Calibration Region Custom ROI Region
	[DllImport("VREX", EntryPoint = "set_calibration_region_circle", CharSet = CharSet.Unicode)]
	private static extern void setCalibrationRegionCircleDLL(float center_x, float center_y, float radius);
	
	// API 15 : SET Calibration Region Custom ROI Region
	[DllImport("VREX", EntryPoint = "set_calibration_region_rect", CharSet = CharSet.Unicode)]
	private static extern void setCalibrationRegionRectDLL(float min_x, float min_y, float max_x, float max_y);
	
	// API 16 : START Calibration
	[DllImport("VREX", EntryPoint = "start_calibration", CharSet = CharSet.Unicode)]
	private static extern bool startCalibrationDLL(PluginParams.calibrationCallback callback);
	
	// API 16 : START Calibration with Dance of Dance
	[DllImport("VREX", EntryPoint = "start_calibration_both_eyes", CharSet = CharSet.Unicode)]
	private static extern bool startCalibrationDLL(PluginParams.calibrationCallback left_callback, PluginParams.calibrationCallback right_callback);
	
	
	// API 17 : STOP Calibration
	[DllImport("VREX", EntryPoint = "stop_calibration", CharSet = CharSet.Unicode)]
	private static extern bool stopCalibrationDLL();
	
	// API 18 : START Calibration with Extra params
	[DllImport("VREX", EntryPoint = "start_calibration_set_type", CharSet = CharSet.Unicode)]
	private static extern bool startCalibrationDLL(PluginParams.calibrationCallback callback, int calibration_type);
	
	// API 18 : START Calibration with Extra params with Dance of Dance
	[DllImport("VREX", EntryPoint = "start_calibration_set_type_both_eyes", CharSet = CharSet.Unicode)]
	private static extern bool startCalibrationDLL(PluginParams.calibrationCallback left_callback, PluginParams.calibrationCallback right_callback, int calibration_type);
	
	// API 1x : GO Next Calibration Point
	[DllImport("VREX", EntryPoint = "collect_next_calibration_point", CharSet = CharSet.Unicode)]
	private static extern bool collectNextCalibrationPointDLL(); 
	
///////////////////////////////////////////////////////////////
	
	
	// singleton property (multi-thread issue : calling order [ clinet --> gaze --> calibration --> camera ])
	private static DLLImportCalibration instance;
	
	// Callbacks : native
    private PluginParams.calibrationCallback native_left_calibration;
    /// <summary>
    /// Keeping these delegates in fields keeps them reachable for the garbage collector while the
    /// native library may still call them after startCalibration returns.
    /// </summary>
    private PluginParams.calibrationCallback native_right_calibration;

	// Callbacks : lisners defined
	private PluginParams.calibrationCallback calibration_left_callbacks; 
	/// <summary>
	/// Multicast listener chains, null when no listener is registered; the static relays check for
	/// null before invoking.
	/// </summary>
	private PluginParams.calibrationCallback calibration_right_callbacks; 

	// flag
	private bool doing_calibration;
	
	// singleton : Constructor with No params
	private DLLImportCalibration() {
		
		// Created once per instance and reused for every start call, so the native side always
		// receives the same delegate objects.
		native_left_calibration = new PluginParams.calibrationCallback(onLeftCalibration);
		native_right_calibration = new PluginParams.calibrationCallback(onRightCalibration);
		
		doing_calibration = false;
	}
	
	// Singleton : Get From Client
	public static DLLImportCalibration getInstance() {
		if(instance == null) {
			instance = new DLLImportCalibration();
		}
		return instance;
	}

	/// <summary>
	/// Static, so it reaches state through instance, which exists by the time any start call has
	/// passed this delegate to native code.
	/// </summary>
	private static void onLeftCalibration(bool finished, float progress, float point_x, float point_y) {
		if (instance.calibration_left_callbacks != null) {
			instance.calibration_left_callbacks(finished, progress, point_x, point_y);
		} else {
			Debug.LogWarning("Calibration Callback is ignored...");
		}
		// Checked after the listeners run, so they see the -888 point before region changes become
		// possible again.
		if (point_x == -888.0f && point_y == -888.0f) {
			instance.doing_calibration = false;
		}
	}
	
	/// <summary>
	/// Same logic as the left relay; either eye reporting -888 on both coordinates clears the
	/// shared flag.
	/// </summary>
	private static void onRightCalibration(bool finished, float progress, float point_x, float point_y) {
		if (instance.calibration_right_callbacks != null) {
			instance.calibration_right_callbacks(finished, progress, point_x, point_y);
		} else {
			Debug.LogWarning("Calibration Callback is ignored...");
		}
		if (point_x == -888.0f && point_y == -888.0f) {
			instance.doing_calibration = false;
		}
	}
	
	// Calibration Methods ==========================
	public void setCalibrationRegion(float center_x, float center_y, float radius) {
		// While a calibration is running the call is silently ignored, with no return value to
		// signal it.
		if (!doing_calibration) {
			Debug.LogWarning("Calibration setCalibrationRegion Circle...");
			setCalibrationRegionCircleDLL(center_x, center_y, radius);
		}		
	}
	
	public void setCalibrationRegion(float min_x, float min_y, float max_x, float max_y) {
		if (!doing_calibration) {
			Debug.LogWarning("Calibration setCalibrationRegion Rect...");
			setCalibrationRegionRectDLL(min_x, min_y, max_x, max_y);
		}		
	}
	
	public bool startCalibration() {
		bool did_start;
		
		// Even this parameterless overload uses the both-eyes native entry point, so left and
		// right relays are always installed.
		did_start = startCalibrationDLL(native_left_calibration, native_right_calibration);
		if (!did_start) {
			// On failure doing_calibration stays false, so region setters keep working and the
			// caller can retry.
			Debug.Log("Calibration Start Failed. Try set region, or restart");
		} else {
			doing_calibration = true;
		}		
		return did_start;
	}
	
		
	public bool startCalibration(int calibration_type) {
		bool did_start;
		
		// calibration_type is passed to the native call without range checks.
		did_start = startCalibrationDLL(native_left_calibration, native_right_calibration, calibration_type);
		if (!did_start) {
			Debug.Log("Calibration Start with Type Failed. Try set region, or restart");
		} else {
			doing_calibration = true;	
		}				
		return did_start;
	}
	
	public bool stopCalibration() {
		// Does not touch doing_calibration; only a relayed -888 point clears it, so region setters
		// stay blocked until that arrives.
		return stopCalibrationDLL();
	}	
	
	public void collectNextCalibrationPoint () {
		collectNextCalibrationPointDLL ();
	}
	
	// Calibration CB Methods ==========================
	public void setCalibrationCallback(PluginParams.calibrationCallback left_call_back, PluginParams.calibrationCallback right_call_back)  {
		// Removing before adding keeps a delegate from being chained twice: calling this twice
		// with the same handler still fires it once per point.
		calibration_left_callbacks -= left_call_back;
		calibration_left_callbacks += left_call_back;
		calibration_right_callbacks -= right_call_back;
		calibration_right_callbacks += right_call_back;
	}
	
	public void removeCalibrationCallback(PluginParams.calibrationCallback left_call_back, PluginParams.calibrationCallback right_call_back)  {
		// Removing a delegate that is not in the chain, or removing null, leaves the chain
		// unchanged.
		calibration_left_callbacks -= left_call_back;
		calibration_right_callbacks -= right_call_back;
	}
}

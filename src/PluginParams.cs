/**
 * Callbacks of the native driver
 */
public class PluginParams {
	/// <summary>
	/// Each eye's calibration listener receives the same report in the tests.
	/// </summary>
	public delegate void calibrationCallback(bool finished, float progress, float point_x, float point_y);
	public delegate void gazeCallback(bool found, float gaze_x, float gaze_y, double frame_time);
	/// <summary>
	/// eyelid_distance is -1 in the tests whenever the eyelid stream is off.
	/// </summary>
	public delegate void rawGazeCallback(bool found, float pupil_size, float pupil_x, float pupil_y, float glint_x, float glint_y, float eyelid_distance, double frame_time);
	public delegate void streamCallback(bool streaming);
}

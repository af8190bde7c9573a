/*
 * Runs eye-tracker calibration on a worker thread, keeping the blocking Stream Engine calls off
 * Unity's main thread. Each public coroutine wraps one command. AwaitResponse places the command
 * in the shared _command slot; the worker runs it and posts a CalibrationCommandResult under
 * _lock, which the coroutine then collects. Only one command can be in flight at a time. The
 * expected order is StartCalibration, then CalibratePoint for each point, then ApplyCalibration or
 * CancelCalibration. Start opens the API and device, and a successful apply or a cancel closes
 * them again; Dispose stops the worker loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using Tobii.StreamEngine;
using static Tobii.StreamEngine.Interop;

public class CalibrationFlow : IDisposable
{
    public enum CalibrationCommandType
    {
        StartCalibration,
        CollectCalibrationDataForPoint,
        ComputeAndApplyCalibration,
        StopCalibration
    }

    /// <summary>
    /// Immutable request. Data carries an InitData for StartCalibration and a boxed Vector3 for
    /// CollectCalibrationDataForPoint, and is null otherwise.
    /// </summary>
    public class CalibrationCommand
    {
        public CalibrationCommand(CalibrationCommandType type, object commandData = null)
        {
            Type = type;
            Data = commandData;
        }

        public CalibrationCommandType Type { get; }
        public object Data { get; }
    }

    /// <summary>
    /// Keeps only the command type and the Stream Engine error, not the data that was sent.
    /// </summary>
    public class CalibrationCommandResult
    {
        public CalibrationCommandResult(CalibrationCommand original, tobii_error_t result)
        {
            Result = result;
            CommandType = original.Type;
        }

        public CalibrationCommandType CommandType { get; }
        public tobii_error_t Result { get; }
    }

    /// <summary>
    /// Guards the handoff between the two threads: TrySetCommand fills _command, ExecuteCommand
    /// clears it and fills _commandResult, and GetResult takes and clears the result.
    /// </summary>
    private readonly object _lock = new object();

    /// <summary>
    /// Used only on the worker thread. DoStartCalibration sets it and CloseDeviceConnection clears
    /// it.
    /// </summary>
    bool isCalibrating = false;
    /// <summary>
    /// Held from DoInitializeCalibration until CloseDeviceConnection, which resets both to
    /// IntPtr.Zero.
    /// </summary>
    IntPtr api;
    IntPtr device;

    Thread _thread;
    /// <summary>
    /// The worker loop reads _running and _command without taking the lock, which is why both are
    /// volatile. KillJoin clears _running.
    /// </summary>
    volatile bool _running;
    volatile CalibrationCommand _command;
    /// <summary>
    /// Single-slot mailbox: it holds one posted result until GetResult takes it.
    /// </summary>
    CalibrationCommandResult _commandResult;

    InitData _initData;
    /// <summary>
    /// Boxed into the StartCalibration command so that the license text read in the constructor
    /// reaches the worker.
    /// </summary>
    struct InitData
    {
        public string License;
    }

    public CalibrationFlow()
    {
        // The license comes from a TextAsset named se_license_key in a Resources folder; if the
        // asset is missing, Load returns null and reading .text throws here.
        _initData = new InitData
        {
            License = Resources.Load<TextAsset>("se_license_key").text
        };

        if (_thread != null)
        {
            Debug.LogError("Thread already started. Returning.");
            return;
        }

        _running = true;
        // A background thread does not keep the process alive. It starts polling at once and runs
        // until KillJoin clears _running.
        _thread = new Thread(ThreadFunction) { IsBackground = true };
        _thread.Start();
    }

    /// <summary>
    /// Opens its own API and device only to read the details, then closes both. Null means one of
    /// the first four steps failed, and what was opened is closed; close failures are only logged.
    /// </summary>
    public static string[] GetDeviceInfo()
    {
        tobii_error_t result;

        IntPtr _api;
        result = tobii_api_create(out _api, null);
        if (result != tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            Debug.LogError("calibration API create failed, error=" + result);
            return null;
        }

        List<string> urls;
        result = tobii_enumerate_local_device_urls(_api, out urls);
        if (result != tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            Debug.LogError("enumerating eye tracking devices failed, error=" + result);
            tobii_api_destroy(_api);
            return null;
        }

        IntPtr _device;
        // Uses the first enumerated device; with none found, a null URL is passed.
        result = tobii_device_create(_api, urls.FirstOrDefault(), Interop.tobii_field_of_use_t.TOBII_FIELD_OF_USE_INTERACTIVE, out _device);

        if (result != tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            Debug.LogError("connecting eye tracking device failed, error=" + result);
            tobii_api_destroy(_api);
            return null;
        }

        tobii_device_info_t deviceInfo;
        result = tobii_get_device_info(_device, out deviceInfo);
        if (result != tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            Debug.LogError("unable to obtain eye tracking device information, error=" + result);
            tobii_device_destroy(_device);
            tobii_api_destroy(_api);
            return null;
        }

        result = tobii_device_destroy(_device);
        _device = IntPtr.Zero;
        if (result != tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            Debug.LogError("failed to disconnect from an eye tracking device, error=" + result);
        }

        result = tobii_api_destroy(_api);
        _api = IntPtr.Zero;
        if (result != tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            Debug.LogError("API shutdown failed, error=" + result);
        }

        // Ten strings in a fixed order; their position in the array is the only label each value
        // has.
        var toReturn = new[]
        {
            deviceInfo.firmware_version,
            deviceInfo.generation,
            deviceInfo.hw_calibration_date,
            deviceInfo.hw_calibration_version,
            deviceInfo.integration_id,
            deviceInfo.integration_type,
            deviceInfo.lot_id,
            deviceInfo.model,
            deviceInfo.runtime_build_version,
            deviceInfo.serial_number,
        };
        return toReturn;
    }

    /// <summary>
    /// Each public coroutine must be run by StartCoroutine or yielded from one. It ends only after
    /// the worker has posted a result, and an error is only logged, never returned.
    /// </summary>
    public IEnumerator StartCalibration()
    {
        yield return AwaitResponse(new CalibrationCommand(CalibrationCommandType.StartCalibration, _initData));
    }

    public IEnumerator CancelCalibration()
    {
        yield return AwaitResponse(new CalibrationCommand(CalibrationCommandType.StopCalibration));
    }

    public IEnumerator ApplyCalibration()
    {
        yield return AwaitResponse(new CalibrationCommand(CalibrationCommandType.ComputeAndApplyCalibration));
    }

    /// <summary>
    /// The point travels as a Vector3 and becomes a Vector2 on the worker, so z is ignored; x and y
    /// are expected in [0, 1].
    /// </summary>
    public IEnumerator CalibratePoint(Vector3 point)
    {

        yield return AwaitResponse(new CalibrationCommand(CalibrationCommandType.CollectCalibrationDataForPoint, point));
    }

    /// <summary>
    /// First retries once per frame until the slot is free, then polls once per frame for the
    /// result. Assumes one awaiting caller at a time, because GetResult hands over whichever result
    /// was posted.
    /// </summary>
    private IEnumerator AwaitResponse(CalibrationCommand command)
    {
        // TrySetCommand logs "Thread is busy" on every failed try, so this retry can log once per
        // frame.
        while (!TrySetCommand(command))
        {
            yield return null;
        }

        CalibrationCommandResult response = null;
        while (response == null)
        {
            yield return null;
            response = GetResult();
        }

        if (response.Result != tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            Debug.LogError($"Calibration error: {response.Result}");
        }
    }

    /// <summary>
    /// Take-and-clear, so each result is handed out once.
    /// </summary>
    private CalibrationCommandResult GetResult()
    {
        lock (_lock)
        {
            var toReturn = _commandResult;
            _commandResult = null;
            return toReturn;
        }
    }

    /// <summary>
    /// Refuses while _command is set. The worker clears it only after posting the result, so a new
    /// command cannot replace one that is still running.
    /// </summary>
    private bool TrySetCommand(CalibrationCommand command)
    {
        lock (_lock)
        {
            if (_command != null)
            {
                Debug.LogError("Thread is busy");
                return false;
            }

            _command = command;
            return true;
        }
    }

    /// <summary>
    /// Sleeps 1 ms per pass while idle. A command runs to completion before _running is checked
    /// again, so a join made during a long blocking call can time out.
    /// </summary>
    void ThreadFunction()
    {
        while (_running)
        {
            if (_command == null)
            {
                Thread.Sleep(1);
            }
            else
            {
                ExecuteCommand(_command);
            }
        }
    }


    private void ExecuteCommand(CalibrationCommand command)
    {
        tobii_error_t result;

        switch (command.Type)
        {
            case CalibrationCommandType.StartCalibration:
                Debug.Log("Start calibration");
                // Initialize, then start. On success the device is open, in calibration mode, and
                // its old calibration data has been cleared.
                var data = (InitData)command.Data;
                result = DoInitializeCalibration(data.License);
                if (result == tobii_error_t.TOBII_ERROR_NO_ERROR)
                {
                    result = DoStartCalibration();
                }
                break;
            case CalibrationCommandType.CollectCalibrationDataForPoint:
                Debug.Log("Collect calibration data for point");
                // Unboxed as Vector3; passing it to DoCalibratePoint converts it implicitly to
                // Vector2.
                var point = (Vector3) command.Data;
                result = DoCalibratePoint(point);
                break;
            case CalibrationCommandType.ComputeAndApplyCalibration:
                Debug.Log("Compute and apply calibration");
                // After a successful apply, the session is stopped and the device and API are
                // closed. A failed apply leaves the session open, and CancelCalibration can close
                // it.
                result = DoApplyCalibration();
                if (result == tobii_error_t.TOBII_ERROR_NO_ERROR)
                {
                    result = DoStopCalibration();
                }

                break;
            case CalibrationCommandType.StopCalibration:
                Debug.Log("Stop calibration");
                result = DoStopCalibration();
                break;

            default:
                throw new ArgumentOutOfRangeException();
        }

        // Posting the result and clearing _command happen together under the lock, so
        // TrySetCommand never finds an empty slot before the result is ready.
        lock (_lock)
        {
            _commandResult = new CalibrationCommandResult(command, result);
            _command = null;
        }
    }

    /// <summary>
    /// Initializes the calibration procedure. If calibration is already in progress then
    /// calling this function will have no effect.
    /// </summary>
    /// <returns>
    /// TOBII_ERROR_NO_ERROR if initialization procedure succesful.
    /// </returns>
    private tobii_error_t DoInitializeCalibration(string license)
    {
        // Only DoStartCalibration sets isCalibrating, so a second start during a session returns
        // CALIBRATION_BUSY before a second API is created.
        if (isCalibrating)
        {
            return tobii_error_t.TOBII_ERROR_CALIBRATION_BUSY;
        }

        tobii_error_t result;

        // Create API
        result = tobii_api_create(out api, null);
        if (result != tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            Debug.LogError("calibration API create failed, error=" + result);
            return result;
        }

        // Enumerate devices and connect to the first one found
        List<string> urls;
        result = tobii_enumerate_local_device_urls(api, out urls);
        if (result != tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            Debug.LogError("enumerating eye tracking devices failed, error=" + result);
            tobii_api_destroy(api);
            return result;
        }

        // Filled by the create call; any entry other than OK is logged below. With no device found,
        // the URL passed is null and the create call fails.
        var validationResult = new List<tobii_license_validation_result_t>();
        result = tobii_device_create_ex(api, urls.FirstOrDefault(), Interop.tobii_field_of_use_t.TOBII_FIELD_OF_USE_INTERACTIVE, new[] { license }, validationResult, out device);
        if (result != tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            Debug.LogError("connecting eye tracking device failed, error=" + result);
            tobii_api_destroy(api);
            return result;
        }

        var err = validationResult.FirstOrDefault(vr => vr != tobii_license_validation_result_t.TOBII_LICENSE_VALIDATION_RESULT_OK);
        if (err != tobii_license_validation_result_t.TOBII_LICENSE_VALIDATION_RESULT_OK)
        {
            Debug.Log("Calibration is not available");
            Debug.LogError("SE license validation error=" + err);
            return tobii_error_t.TOBII_ERROR_INSUFFICIENT_LICENSE;
        }

        return result;
    }

    /// <summary>
    /// Stops only the worker loop; it neither ends an open calibration session nor closes the
    /// device.
    /// </summary>
    public void Dispose()
    {
        KillJoin(10);
    }

    /// <summary>
    /// Returns true if the loop was already stopped or the thread joined in time, and false on
    /// timeout.
    /// </summary>
    bool KillJoin(int timeoutMilliseconds)
    {
        if (!_running)
            return true;

        _running = false;
        Debug.Log("Joining calibration thread.");
        return _thread.Join(timeoutMilliseconds);
    }

    /// <summary>
    /// Starts calibration procedure. If calibration is not initialized then calling this
    /// function will have no effect.
    /// </summary>
    /// <returns>
    /// TOBII_ERROR_NO_ERROR if calibration processedure is successfully started.
    /// </returns>
    private tobii_error_t DoStartCalibration()
    {
        if (isCalibrating)
        {
            return tobii_error_t.TOBII_ERROR_CALIBRATION_BUSY;
        }
        isCalibrating = true;

        // Enter calibration mode
        tobii_error_t result;
        // Calibrates both eyes together.
        result = tobii_calibration_start(device, tobii_enabled_eye_t.TOBII_ENABLED_EYE_BOTH);
        if (result != tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            Debug.LogError("calibration_start failed, error=" + result);
            return result;
        }
        Debug.Log("calibration STARTED");

        // discard possibly old calibration data
        result = tobii_calibration_clear(device);
        if (result != tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            Debug.LogError("calibration_clear failed, error=" + result);
            return result;
        }
        Debug.Log("old calibration data removed");

        return result;
    }

    /// <summary>
    /// Applies new calibration if calibration is done. Calibration procedure must be initialized
    /// and started before calling this function.
    /// </summary>
    /// <returns>
    /// TOBII_ERROR_NO_ERROR if new calibration successfully applied.
    /// </returns>
    private tobii_error_t DoApplyCalibration()
    {
        if (!isCalibrating)
        {
            return tobii_error_t.TOBII_ERROR_CALIBRATION_NOT_STARTED;
        }

        tobii_error_t result;
        // Computes the calibration from the points collected since the clear in
        // DoStartCalibration.
        result = tobii_calibration_compute_and_apply(device);
        if (result != tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            Debug.LogError("calibration application failed, error=" + result);
            return result;
        }

        Debug.Log("The new calibration data has been applied to the eye tracking device");
        return result;
    }

    /// <summary>
    /// Stops calibration procedure and releases the calibration API. After calling 
    /// this function DoInitializeCalibration() must be called to reinitialize API.
    /// </summary>
    /// <returns>
    /// TOBII_ERROR_NO_ERROR if the connection is successfully closed.
    /// </returns>
    public tobii_error_t DoStopCalibration()
    {
        // With no session running, this returns CALIBRATION_BUSY and closes nothing.
        if (!isCalibrating)
        {
            return tobii_error_t.TOBII_ERROR_CALIBRATION_BUSY;
        }

        tobii_error_t result;
        result = tobii_calibration_stop(device);
        if (result != tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            Debug.LogError("stopping the calibration failed, error=" + result);
        }
        else
        {
            Debug.Log("calibration STOPPED");
        }


        // Closes connection to a device, make sure to call tobii_calibration_stop before calling this.
        result = CloseDeviceConnection();

        return result;
    }

    /// <summary>
    /// Collects calibration data at the given point. Calibration must be initialized and started 
    /// before calling this function. Function blocks until calibration data is collected.
    /// </summary>
    /// <param name="point">position of calibration point to collect. Valid range is [0, 1] on both axes.</param>
    /// <returns>
    /// TOBII_ERROR_NO_ERROR if calibration data is is successfully collected.
    /// </returns>
    public tobii_error_t DoCalibratePoint(Vector2 point)
    {
        if (!isCalibrating)
        {
            return tobii_error_t.TOBII_ERROR_CALIBRATION_NOT_STARTED;
        }

        // The y value is flipped before it reaches Stream Engine: a point at (0.25, 0.8) is
        // collected at (0.25, 0.2).
        var result = tobii_calibration_collect_data_2d(device, point.x, 1f - point.y);
        if (result != tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            Debug.LogError("failed to collect calibration data, error=" + result);
            return result;
        }
        else
        {
            Debug.Log($"calibration data recorded for the point {point.x},{point.y}");
        }

        return result;
    }

    /// <summary>
    /// Disconnects from a device and destroys the calibration API.
    /// </summary>
    private tobii_error_t CloseDeviceConnection()
    {
        // Cleared first, so the flag reads false even if the destroy calls below fail.
        isCalibrating = false;

        tobii_error_t result;
        // The device is destroyed before the API that created it. The device step's error is only
        // logged; the API step's error is returned.
        result = tobii_device_destroy(device);
        device = IntPtr.Zero;
        if (result != tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            Debug.LogError("failed to disconnect from an eye tracking device, error=" + result);
        }

        result = tobii_api_destroy(api);
        api = IntPtr.Zero;
        if (result != tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            Debug.LogError("API shutdown failed, error=" + result);
        }

        return result;
    }
}

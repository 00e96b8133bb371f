/*
 * Reads touch-sensor samples from a serial port on a background thread and routes them to view
 * models, callbacks and the shared data bridge. InitUARTDebug runs first to size the per-key state
 * from the bridge's key list. UARTDebugFunction(false) then picks a port, opens it at 115200 baud
 * 8N1 and starts one of two parsers chosen by display mode; UARTDebugFunction(true) aborts that
 * thread and closes the port. Each parser reads fixed-size blocks, appends them to the raw log,
 * resynchronises on a frame header and decodes a pin index, a background flag and a value per
 * frame. Background frames, or a pin's first frame, set that pin's no-touch baseline, later frames
 * go to the UI dispatcher, and a pin reported twice marks the start of a new scan cycle.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using QTouch.enums;
using QTouch.View;
using System.Windows;
using System.Threading;
using QTouch.ViewModel;
using System.Windows.Threading;

namespace QTouch.Servies
{
    public static class UARTDebugService
    {
        /// <summary>
        /// Used to show the port dialog and push measurement updates on the UI thread; it is
        /// invoked without a null check, so it has to be set before starting.
        /// </summary>
        public static Dispatcher MainDispatcher { get; set; }

        /// <summary>
        /// Supplies KeyNameList, whose order defines pin indices and the size of every per-pin
        /// list, and NoTouchData, which receives each pin's baseline value.
        /// </summary>
        public static CalibrationToSimulateDataBridge DataBridge;

        public static VerifyViewModel VerifyViewModel { get; set; }

        public static DiagnosticScopeViewModel DiagnosticScopeViewModel { get; set; }

        /// <summary>
        /// Invoked on the worker thread after every decoded frame that passes the range checks, not
        /// through the dispatcher.
        /// </summary>
        public static Action EnableViewAction { get; set; }

        /// <summary>
        /// Called on the worker thread with (pin index, value) whenever a baseline is taken.
        /// </summary>
        public static Action<int, int> ReportBackgroundAction { get; set; }

        /// <summary>
        /// Called on the UI thread, inside the dispatcher call, for each measurement frame.
        /// </summary>
        public static Action<int, int> ReportCountAction { get; set; }

        /// <summary>
        /// Invoked on the UI thread once, right after the port opens successfully.
        /// </summary>
        public static Action StartCountDownAction { get; set; }

        #region -Define-
        /// <summary>
        /// Block size for the standard parser; a frame is 4 bytes (header, channel byte, two value
        /// bytes), so one block holds at most 25 frames.
        /// </summary>
        private const int UARTUpdateBytes = 100;
        /// <summary>
        /// Block size for the NX1 parser; a frame is 7 bytes (three header bytes, channel byte,
        /// three value bytes), so 1400 bytes hold 200 frames.
        /// </summary>
        private const int UARTUpdateBytesNX1 = 200 * 7;

        /// <summary>
        /// Bit6: Data Type
        /// </summary>
        private const byte BackgroundMask = 0x40;
        /// <summary>
        /// Bit0: PIN Location
        /// </summary>
        private const byte BackgroundLoc = 0x06;
        /// <summary>
        /// Every byte read from the port, including bytes skipped during resynchronisation, is
        /// appended here on the worker thread; InitUARTDebug clears it.
        /// </summary>
        private static List<byte> _uartDataLog = new List<byte>();
        /// <summary>
        /// Returns the same list instance the worker appends to.
        /// </summary>
        public static List<byte> UARTDataLog { get { return _uartDataLog; } }

        /// <summary>
        /// Number of scan cycles.
        /// </summary>
        static int _scanTimes = 0;

        ///<summary>
        /// UART serial port.
        /// </summary>
        private static SerialPort _serialPort;

        /// <summary>
        /// The thread to process the UART data.
        /// </summary>
        private static Thread _uartDataProcessThread;

        /// <summary>
        /// Whether the background setup of pin is successful.
        /// </summary>
        private static List<bool> _uartBackgroundInitState;

        /// <summary>
        /// The data received in the MEASURE stage.
        /// </summary>
        private static List<bool> _uartDataState;

        /// <summary>
        /// The name of connected COM port.
        /// </summary>
        private static string _currentPortName;

        /// <summary>
        /// A header byte counts as a frame start only when the byte after it is not also a header
        /// byte.
        /// </summary>
        private const byte UARTFrameStartData = 0xA5;

        /// <summary>
        /// An NX1 frame start needs all three bytes in order plus bit 7 of the following channel
        /// byte clear.
        /// </summary>
        private static byte[] UARTFrameStartDataNX1 = new byte[] { 0xA5, 0x5A, 0x96 };

        /// <summary>
        /// Get the inKey data to Diagnostic.
        /// </summary>
        private static List<int> _inKeyData;

        /// <summary>
        /// TPCHS and the corresponding Pin port name.
        /// </summary>
        private static Dictionary<byte, string> _tpchsPinNameMapping = new Dictionary<byte, string>
            {
                { 0x00, "TP0" },
                { 0x01, "TP1" },
                { 0x02, "TP2" },
                { 0x03, "TP3" },
                { 0x04, "TP4" },
                { 0x05, "TP5" },
                { 0x06, "TP6" },
                { 0x07, "TP7" },
                { 0x08, "TP8" },
                { 0x09, "TP9" },
                { 0x0A, "TP10" },
                { 0x0B, "TP11" },
                { 0x0C, "TP12" },
                { 0x0D, "TP13" },
                { 0x0E, "TP14" },
                { 0x0F, "TP15" },
                { 0x10, "Group0" },
                { 0x11, "Group1" },
                { 0x12, "Group2" },
                { 0x13, "Group3" },
                { 0x16, "InKey" },
                { 0x17, "All Key" }
            };

        /// <summary>
        /// The mask to get channel no from the UART data.
        /// </summary>
        private const byte TPCHSMask = 0x3F;

        #endregion

        /// <summary>
        /// Resets the scan counter, raw log and per-pin background flags, and stores the caller's
        /// InKey list. In non-NX1 modes NoTouchData is rebuilt with one zero per key so the parser
        /// can index it by pin; in NX1 modes its existing contents are kept and are written by pin
        /// index.
        /// </summary>
        public static void InitUARTDebug(CalibrationToSimulateDataBridge dataBridge, List<int> inKeyData)
        {
            DataBridge = dataBridge;
            _inKeyData = inKeyData;
            _scanTimes = 0;
            _uartBackgroundInitState = new List<bool>();
            _uartDataLog.Clear();

            // The InKey list may be null; it is cleared in place so the caller's reference keeps
            // receiving the new values.
            if (_inKeyData != null)
            {
                _inKeyData.Clear();
            }

            if (DataBridge.UiDisplayMode != UiDiplayMode.Nx1EF && DataBridge.UiDisplayMode != UiDiplayMode.Nx1)
            {
                DataBridge.NoTouchData.Clear();
            }

            // One entry per key name, so index i lines up with the KeyNameList index that
            // GetPinIndex returns.
            for (int i = 0; i < DataBridge.KeyNameList.Count; i++)
            {
                _uartBackgroundInitState.Add(false);
                if (DataBridge.UiDisplayMode != UiDiplayMode.Nx1EF && DataBridge.UiDisplayMode != UiDiplayMode.Nx1)
                {
                    DataBridge.NoTouchData.Add(0);
                }
            }
        }

        /// <summary>
        /// Restarts the x coordinate used for scope points and InKey alignment without touching any
        /// other state.
        /// </summary>
        public static void ResetScanTimes()
        {
            _scanTimes = 0;
        }

        /// <summary>
        /// Start/Stop UART debug.
        /// </summary>
        /// <param name="stopFlag">
        /// True: To Stop;
        /// False: To Start.
        /// </param>
        public static void UARTDebugFunction(bool stopFlag)
        {
            #region -UART Process is not Go to the End-

            if (!stopFlag)
            {
                #region -Open Serial Port-

                // No ports at all ends start-up with a message before any port or thread is
                // touched.
                var portList = SerialPort.GetPortNames();

                if (portList == null || portList.Length == 0)
                {
                   
                    MessageBox.Show("There is no Serial Ports. Please check UART connection.", "Q-Touch",
                                    MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                else
                {
                    bool isSelectExistInList = false;
                    // With exactly one port it is used without asking; with several, the
                    // previously chosen name is reused only if it is still listed, otherwise the
                    // user chooses.
                    if (portList.Length == 1)
                    {
                        isSelectExistInList = true;
                        _currentPortName = portList[0];
                    }
                    else if (!string.IsNullOrEmpty(_currentPortName))
                    {
                        foreach (string portName in portList)
                        {
                            if (portName == _currentPortName)
                            {
                                isSelectExistInList = true;
                                break;
                            }
                        }
                    }

                    if (!isSelectExistInList)
                    {

                        // Invoke blocks until the dialog closes. A cancel sets the name to null,
                        // and the return inside the lambda leaves only the lambda, so the check
                        // below is what actually stops start-up.
                        MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                var serialPortSelectViewModel = new SerialPortSelectViewModel();
                                serialPortSelectViewModel.SerialPorts = portList;
                                var result = new SerialPortSelectWindow(serialPortSelectViewModel) {WindowStartupLocation = WindowStartupLocation.CenterScreen }.ShowDialog();
                                if (result != true)
                                {
                                    MessageBox.Show("Please select a Serial Port first!", "Q-Touch", MessageBoxButton.OK, MessageBoxImage.Hand);
                                    _currentPortName = null;
                                    return;
                                }
                                // SelectedIndex indexes the same portList array that was handed to
                                // the dialog.
                                _currentPortName = portList[serialPortSelectViewModel.SelectedIndex];
                            }));
                        
                    }

                    if (string.IsNullOrEmpty(_currentPortName))
                    {
                        return;
                    }
                }

                // A port left open by an earlier start is closed before the field is replaced, so
                // only one port is held.
                if (_serialPort != null && _serialPort.IsOpen)
                {
                    _serialPort.Close();
                }

                _serialPort = new SerialPort();
                _serialPort.PortName = _currentPortName;
                _serialPort.BaudRate = 115200;
                _serialPort.DataBits = 8;
                _serialPort.StopBits = StopBits.One;
                _serialPort.Parity = Parity.None;
                // A 64 KB driver buffer leaves room for many blocks to pile up while the worker
                // sleeps or waits on the UI thread.
                _serialPort.ReadBufferSize = 64 * 1024;

                try
                {
                    // If opening fails, the port is closed when partly open, errors from that
                    // close are ignored, the user gets an error, and no thread is started.
                    _serialPort.Open();
                }
                catch
                {
                    try
                    {
                        if (_serialPort.IsOpen)
                        {
                            _serialPort.Close();
                        }
                    }
                    catch
                    {
                    }

                    MessageService.ShowError("Open serial port failed.", "Q-Touch");
                    return;
                }

                // The countdown starts on the UI thread only after the port is open.
                MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        if (StartCountDownAction != null)
                        {
                            StartCountDownAction();
                        }
                    }));

                #endregion
                // The parser is chosen once here from the display mode and is not re-checked while
                // it runs.
                if (DataBridge.UiDisplayMode == UiDiplayMode.Nx1EF || DataBridge.UiDisplayMode == UiDiplayMode.Nx1)
                {
                    _uartDataProcessThread = new Thread(ProcessingUARTDataNX1);
                }
                else
                {
                    _uartDataProcessThread = new Thread(ProcessingUARTData);
                }

                // A background thread does not keep the process alive after the window closes.
                _uartDataProcessThread.IsBackground = true;
                _uartDataProcessThread.Start();
            }
            #endregion

            #region -UART Process is Alive-

            else
            {
                // The stop path aborts the worker and then closes the port; the worker also
                // returns by itself when it finds the port null or closed at the top of its loop.
                if (_uartDataProcessThread != null && _uartDataProcessThread.IsAlive)
                {
                    _uartDataProcessThread.Abort();
                    _uartDataProcessThread = null;
                }

                if (_serialPort != null && _serialPort.IsOpen)
                {
                    _serialPort.Close();
                }
            }

            #endregion
        }

        /// <summary>
        /// Processing the UART data.
        /// </summary>
        private static void ProcessingUARTData()
        {
            // Each pass handles one 100-byte block; the loop ends only when the port is null or
            // closed.
            while (true)
            {
                if (_serialPort == null)
                {
                    return;
                }
                if (!_serialPort.IsOpen)
                {
                    return;
                }

                // The per-cycle flags are created lazily on the first pass and then kept across
                // runs.
                if (_uartDataState == null)
                {
                    InitUARTDataState();
                }

                // Any exception in a pass, such as an out-of-range index on a frame cut off at the
                // block end, is swallowed and the next block is read.
                try
                {
                    // Polls every 5 ms until a whole block is buffered before reading it.
                    while (_serialPort.BytesToRead < UARTUpdateBytes)
                    {
                        Thread.Sleep(5);
                    }
                    var recvByteList = new byte[UARTUpdateBytes];
                    _serialPort.Read(recvByteList, 0, UARTUpdateBytes);
                    // Logged before parsing, so the raw log holds bytes the parser later discards.
                    _uartDataLog.AddRange(recvByteList);

                    int frameIndex = 0;
                    bool startFlag = false;

                    // Finds the first header byte not followed by another one; for a block
                    // starting A5 A5 3F, index 0 fails because its next byte is A5, and index 1 is
                    // taken.
                    do
                    {
                        if (frameIndex + 1 >= UARTUpdateBytes)
                        {
                            break;
                        }

                        if (recvByteList[frameIndex] == UARTFrameStartData &&
                            recvByteList[frameIndex + 1] != UARTFrameStartData)
                        {
                            startFlag = true;
                        }
                        else
                        {
                            frameIndex++;

                        }

                    } while (!startFlag);

                    // With no start in the block, the block is dropped from parsing (it stays in
                    // the log) and a frame split across two blocks is lost.
                    if (!startFlag)
                    {
                        continue;
                    }
                    // frameIndex points at where a header is expected; the check consumes it and
                    // leaves frameIndex on the channel byte.
                    while (frameIndex < UARTUpdateBytes)
                    {

                        // On a missing header, bytes are skipped until a header not followed by
                        // another header, leaving frameIndex on that frame's channel byte; with
                        // none left, the rest of the block is dropped.
                        if (recvByteList[frameIndex++] != UARTFrameStartData)
                        {
                            bool startIndexFinded = false;
                            while (frameIndex + 1 < UARTUpdateBytes)
                            {
                                if (recvByteList[frameIndex++] == UARTFrameStartData && recvByteList[frameIndex] != UARTFrameStartData)
                                {
                                    startIndexFinded = true;
                                    break;
                                }
                            }

                            if (!startIndexFinded)
                            {
                                break;
                            }
                        }

                        int pinIndex;
                        bool isBackground;
                        // An unknown channel code or a key not in KeyNameList skips the two value
                        // bytes and moves to the next frame.
                        if (!GetPinIndex(recvByteList[frameIndex++], out pinIndex, out isBackground))
                        {
                            frameIndex += 2;
                            continue;
                        }

                        // Big-endian 16-bit value; for example bytes 0x0F 0xA0 give 4000.
                        var pinValue = ((recvByteList[frameIndex++] << 8) | recvByteList[frameIndex++]);

                        // Values of 4096 or more are dropped after the frame has been consumed.
                        if (pinValue >= 4096)
                        {
                            continue;
                        }

                        // GetPinIndex leaves InKey frames at -1. If the list is already longer
                        // than the scan count, the count advances first, so after each add the
                        // list is one entry ahead of _scanTimes.
                        if (pinIndex == -1)// InKey
                        {
                            if (_inKeyData.Count > _scanTimes)
                            {
                                _scanTimes++;
                            }
                            _inKeyData.Add(pinValue);
                            continue;
                        }

                        // Background frames set the baseline directly on the worker thread;
                        // VerifyViewModel receives the value in both value arguments.
                        if (isBackground)
                        {
                            if (VerifyViewModel != null)
                            {
                                VerifyViewModel.OnDataSourceUpdate(pinIndex, pinValue, pinValue);
                            }

                            if (ReportBackgroundAction != null)
                            {
                                ReportBackgroundAction(pinIndex, pinValue);
                            }

                            _uartBackgroundInitState[pinIndex] = true;
                            DataBridge.NoTouchData[pinIndex] = pinValue;
                        }
                        else if (_uartBackgroundInitState[pinIndex])
                        {
                            // A pin already reported in this cycle means a new cycle has begun:
                            // the counter advances, the flags reset, and a 0 is added to InKey
                            // data when no InKey sample came for the new scan, so its indices stay
                            // in step with scan numbers.
                            if (_uartDataState[pinIndex])
                            {
                                _scanTimes++;
                                InitUARTDataState();

                                if (_inKeyData.Count < _scanTimes)
                                {
                                    _inKeyData.Add(0);
                                }
                            }

                            // Invoke is synchronous, so the worker waits for the UI update and the
                            // lambda reads the current _scanTimes as the scope's x value.
                            MainDispatcher.Invoke(DispatcherPriority.Normal,
                                                  new Action(() =>
                                                      {
                                                          if (VerifyViewModel != null)
                                                          {
                                                              VerifyViewModel.OnDataSourceUpdate(pinIndex, pinValue, 0);
                                                          }

                                                          if (ReportCountAction != null)
                                                          {
                                                              ReportCountAction(pinIndex, pinValue);
                                                          }

                                                          if (DiagnosticScopeViewModel != null)
                                                          {
                                                              DiagnosticScopeViewModel.OnDataSourceUpdate(pinIndex,
                                                                                                          new Point(
                                                                                                              _scanTimes,
                                                                                                              pinValue));
                                                          }
                                                      }));

                            // Marks this pin as seen so its next measurement frame starts a new
                            // cycle.
                            _uartDataState[pinIndex] = true;
                        }
                        else
                        {
                            // A pin with no baseline yet takes its first non-background value as
                            // the baseline rather than as a measurement.
                            if (VerifyViewModel != null)
                            {
                                VerifyViewModel.OnDataSourceUpdate(pinIndex, pinValue, pinValue);
                            }

                            if (ReportBackgroundAction != null)
                            {
                                ReportBackgroundAction(pinIndex, pinValue);
                            }
                            _uartBackgroundInitState[pinIndex] = true;
                            DataBridge.NoTouchData[pinIndex] = pinValue;
                        }

                        // Runs after every frame that reaches this point, whatever branch it took.
                        if (EnableViewAction != null)
                        {
                            EnableViewAction();
                        }
                    }
                }
                catch
                {
                }
            }
        }

        private static void ProcessingUARTDataNX1()
        {
            // Same flow as ProcessingUARTData but with 1400-byte blocks, 1 ms polling, 7-byte
            // frames and a realignment step after the header search.
            while (true)
            {
                if (_serialPort == null)
                {
                    return;
                }
                if (!_serialPort.IsOpen)
                {
                    return;
                }

                if (_uartDataState == null)
                {
                    InitUARTDataState();
                }

                try
                {
                    while (_serialPort.BytesToRead < UARTUpdateBytesNX1)
                    {
                        Thread.Sleep(1);
                    }
                    var recvByteList = new byte[UARTUpdateBytesNX1];
                    _serialPort.Read(recvByteList, 0, UARTUpdateBytesNX1);
                    _uartDataLog.AddRange(recvByteList);

                    int frameIndex = 0;
                    bool startFlag = false;

                    // The search stops while fewer than 7 bytes remain, which also keeps the read
                    // of frameIndex + 3 in bounds.
                    do
                    {
                        if (frameIndex + 6 >= UARTUpdateBytesNX1)
                        {
                            break;
                        }
                        int saeModeBit = (recvByteList[frameIndex + 3] & 0x80) >> 7;

                        if (recvByteList[frameIndex] == UARTFrameStartDataNX1[0] &&
                            recvByteList[frameIndex + 1] == UARTFrameStartDataNX1[1] &&
                            recvByteList[frameIndex + 2] == UARTFrameStartDataNX1[2] &&
                            saeModeBit == 0)
                        {
                            startFlag = true;
                        }
                        else
                        {
                            frameIndex++;

                        }

                    } while (!startFlag);

                    if (!startFlag)
                    {
                        continue;
                    }

                    // Rotates the block so it starts on a header: with the header at 3, bytes
                    // 3..1399 move to 0..1396 and three newly read bytes fill 1397..1399, giving a
                    // full 1400-byte block. The wait blocks until those extra bytes arrive.
                    if (frameIndex != 0)
                    {
                        //Move the UART data befor the index 0 to the end.
                        var lastByteList = new byte[frameIndex];
                        while (_serialPort.BytesToRead < frameIndex)
                        {
                            Thread.Sleep(1);
                        }
                        _serialPort.Read(lastByteList, 0, frameIndex);
                        _uartDataLog.AddRange(lastByteList);

                        Array.Copy(recvByteList, frameIndex, recvByteList, 0, UARTUpdateBytesNX1 - frameIndex);
                        Array.Copy(lastByteList, 0, recvByteList, UARTUpdateBytesNX1 - frameIndex, frameIndex);
                        frameIndex = 0;
                    }

                    // Loops only while a whole 7-byte frame fits from frameIndex.
                    while (frameIndex + 6 < UARTUpdateBytesNX1)
                    {
                        int saeModeBit = (recvByteList[frameIndex + 3] & 0x80) >> 7;
                        // On a mismatch the search runs forward; a match moves frameIndex past the
                        // three header bytes onto the channel byte, the same position the else
                        // branch reaches.
                        if (recvByteList[frameIndex] != UARTFrameStartDataNX1[0] ||
                            recvByteList[frameIndex + 1] != UARTFrameStartDataNX1[1] ||
                            recvByteList[frameIndex + 2] != UARTFrameStartDataNX1[2] ||
                            saeModeBit != 0)
                        {
                            var startIndexFinded = false;
                            for (; frameIndex + 6 < UARTUpdateBytesNX1; frameIndex++)
                            {
                                saeModeBit = (recvByteList[frameIndex + 3] & 0x80) >> 7;
                                if (recvByteList[frameIndex] == UARTFrameStartDataNX1[0] &&
                                    recvByteList[frameIndex + 1] == UARTFrameStartDataNX1[1] &&
                                    recvByteList[frameIndex + 2] == UARTFrameStartDataNX1[2] &&
                                    saeModeBit == 0)
                                {
                                    startIndexFinded = true;
                                    frameIndex = frameIndex + 3;
                                    break;
                                }
                            }

                            if (!startIndexFinded)
                            {
                                break;
                            }
                        }
                        else
                        {
                            frameIndex = frameIndex + 3;
                        }

                        int pinIndex;
                        bool isBackground;
                        if (!GetPinIndexNX1(recvByteList[frameIndex++], out pinIndex, out isBackground))
                        {
                            frameIndex += 3;
                            continue;
                        }

                        // Pin numbers at or beyond the key count are skipped together with their
                        // three value bytes, keeping the per-pin list writes in range.
                        if (pinIndex >= _uartBackgroundInitState.Count)
                        {
                            frameIndex += 3;
                            continue;
                        }

                        // Big-endian 24-bit value; for example 0x00 0x9C 0x40 gives 40000, the
                        // largest value kept.
                        var pinValue = ((recvByteList[frameIndex++] << 16) | (recvByteList[frameIndex++] << 8) | recvByteList[frameIndex++]);

                        // Values above 40000, and zero, are dropped after the frame has been
                        // consumed.
                        if (pinValue > 40000 || pinValue == 0)
                        {
                            continue;
                        }

                        if (isBackground)
                        {
                            if (VerifyViewModel != null)
                            {
                                VerifyViewModel.OnDataSourceUpdate(pinIndex, pinValue, pinValue);
                            }

                            if (ReportBackgroundAction != null)
                            {
                                ReportBackgroundAction(pinIndex, pinValue);
                            }

                            _uartBackgroundInitState[pinIndex] = true;
                            DataBridge.NoTouchData[pinIndex] = pinValue;
                        }
                        else if (_uartBackgroundInitState[pinIndex])
                        {
                            // In NX1 a repeated pin starts a new cycle and also leaves the frame
                            // loop, so that frame and the rest of the block are not shown; no
                            // InKey padding happens here.
                            if (_uartDataState[pinIndex])
                            {
                                _scanTimes++;
                                InitUARTDataState();

                                break;
                            }

                            MainDispatcher.Invoke(DispatcherPriority.Normal,
                                                  new Action(() =>
                                                  {
                                                      if (VerifyViewModel != null)
                                                      {
                                                          VerifyViewModel.OnDataSourceUpdate(pinIndex, pinValue, 0);
                                                      }

                                                      if (ReportCountAction != null)
                                                      {
                                                          ReportCountAction(pinIndex, pinValue);
                                                      }

                                                      if (DiagnosticScopeViewModel != null)
                                                      {
                                                          DiagnosticScopeViewModel.OnDataSourceUpdate(pinIndex,
                                                                                                      new Point(
                                                                                                          _scanTimes,
                                                                                                          pinValue));
                                                      }
                                                  }));

                            _uartDataState[pinIndex] = true;
                        }
                        else
                        {
                            if (VerifyViewModel != null)
                            {
                                VerifyViewModel.OnDataSourceUpdate(pinIndex, pinValue, pinValue);
                            }

                            if (ReportBackgroundAction != null)
                            {
                                ReportBackgroundAction(pinIndex, pinValue);
                            }
                            _uartBackgroundInitState[pinIndex] = true;
                            DataBridge.NoTouchData[pinIndex] = pinValue;
                        }

                        if (EnableViewAction != null)
                        {
                            EnableViewAction();
                        }
                        // Pauses 5 ms after each frame that reaches the end, which paces how often
                        // the UI receives updates.
                        Thread.Sleep(5);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Bit 6 is the background flag and the low 6 bits are a channel code looked up by name,
        /// then mapped to the name's KeyNameList index. For example 0x45 gives background true and
        /// code 0x05, "TP5", which returns its list index or false if the name is not listed. InKey
        /// returns true with -1, and codes missing from the table, such as 0x14, return false.
        /// </summary>
        private static bool GetPinIndex(byte input, out int pinIndex, out bool isBackground)
        {
            pinIndex = -1;
            isBackground = ((input & BackgroundMask) >> 6) == 1;
            byte tpchs = (byte)(input & TPCHSMask);
            string name;
            if (!_tpchsPinNameMapping.TryGetValue(tpchs, out name))
            {
                return false;
            }

            if (name == "InKey")
            {
                return true;
            }

            pinIndex = DataBridge.KeyNameList.IndexOf(name);
            if (-1 == pinIndex)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The low 5 bits are used directly as the pin index with no name lookup, so 0x43 gives pin
        /// 3 with the background flag set; the caller checks the range.
        /// </summary>
        private static bool GetPinIndexNX1(byte input, out int pinIndex, out bool isBackground)
        {
            pinIndex = input & 0x1F;
            isBackground = ((input & BackgroundMask) >> 6) == 1;

            return true;
        }

        /// <summary>
        /// Replaces the list with a new one holding false for each key rather than clearing it, so
        /// the cycle tracking starts empty again.
        /// </summary>
        private static void InitUARTDataState()
        {
            _uartDataState = new List<bool>();
            for (int i = 0; i < DataBridge.KeyNameList.Count; i++)
            {
                _uartDataState.Add(false);
            }

        }
    }
}

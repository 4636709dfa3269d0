/*
 * Runs an analysis session between the UI and an analysis executable on a remote console. Toggle
 * and OpenPixie start a worker thread, PixieStartProc, that connects, copies the executable,
 * reboots the console into it and reconnects, while a modal progress dialog waits for the thread
 * to set its DialogResult. Connect starts a timer whose DoWork marshals ReallyDoWork onto the UI
 * thread. ReallyDoWork moves through fixed phases (version, preload data, GPU data segments, an
 * optional blob query, then ongoing GPU requests), each tracked by sent and confirmed bits.
 * _PendingRequest keeps only one request outstanding at a time, and HandleResponseBuffer clears it
 * when the console replies.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Threading;
using Microsoft.DirectX.Direct3D;
using TraceDumpEngine;
using XDevkit;

namespace Pix
{
    public class PixieConnection
    {
        ToolBarButton _PixieToolBarButton;
        MenuItem _PixieMenuItem;

        /// <summary>
        /// Set to true only by PixieStartProc after the verify command succeeds, and cleared by
        /// Disconnect. DoWork does nothing while it is false, even though the timer is already
        /// running.
        /// </summary>
        bool _IsConnected = false;
        public bool IsConnected
        {
            get { return _IsConnected; }
        }

        /// <summary>
        /// Stops OpenPixie from starting a second worker while one is running. It is cleared after
        /// the document is notified, or when the user cancels the progress dialog.
        /// </summary>
        bool _IsStarting = false;
        /// <summary>
        /// ReallyDoWork sets this once every upload phase is confirmed. PixieStartProc polls it so
        /// that the progress dialog stays open until then.
        /// </summary>
        bool _PixieReady = false;
        public bool PixieReady
        {
            get {return _PixieReady;}
            set {_PixieReady = value;}
        }

        RecordProgress _RecordProgress;
        MainWindow _MainWindow;
        ConsoleConnection _ConsoleConnection;

        /// <summary>
        /// Created by Connect. It first fires DoWork after 1000 ms and then every 100 ms on a
        /// thread-pool thread, and Disconnect disposes it.
        /// </summary>
        System.Threading.Timer _WorkTimer;

        /// <summary>
        /// Each phase word uses bit 0 for sent and bit 1 for confirmed. Connect resets them all to
        /// 0, so a new session repeats every phase.
        /// </summary>
        uint _VersionQuery;
        /// <summary>
        /// Holds the segment index passed to GetCommandBufferDataSegment, which writes the next
        /// index back through the ref argument. A negative value means the last segment has gone
        /// out.
        /// </summary>
        uint _SentGPUData; int _GPUDataSegment;
        uint _GotBlob;
        /// <summary>
        /// Filled by the SetPreLoadData callback during GetPreLoadData, and reset to null by
        /// Connect.
        /// </summary>
        uint _SentPreLoadData; uint[] _PreLoadData;
        GpuDoc _GpuDoc;
        public GpuDoc GpuDoc {get{return _GpuDoc;}}

        /// <summary>
        /// True from a successful SendCommandBuffer until HandleResponseBuffer processes a reply.
        /// While it is set, ReallyDoWork only handles responses and pings.
        /// </summary>
        bool _PendingRequest;

        /// <summary>
        /// Only stores the UI elements and the shared console connection. No connection is made
        /// until OpenPixie runs.
        /// </summary>
        public PixieConnection(MainWindow parent, ToolBarButton toolbar, MenuItem menuItem, ConsoleConnection console)
        {
            _PixieToolBarButton = toolbar;
            _PixieMenuItem = menuItem;
            _MainWindow = parent;
            _ConsoleConnection = console;
            _RecordProgress = new RecordProgress(Loc.Get("PixieProgress"));
            _IsConnected = false;
            _IsStarting = false;
        }

        /// <summary>
        /// Advances the progress bar by its Step value, which OpenPixie sets to 9 out of 100.
        /// PerformStep stops at Maximum, so extra steps are harmless to the bar.
        /// </summary>
        public void Step()
        {
            _RecordProgress.PerformStep();
        }

        /// <summary>
        /// Does nothing while the toolbar button is hidden. Otherwise it stops a running session or
        /// starts a new one. The casts assume the active MDI child is a View whose document is a
        /// GpuDoc.
        /// </summary>
        public void Toggle()
        {
            if (_PixieToolBarButton.Visible)
            {
                if (_IsConnected)
                    ClosePixie();
                else
                {
                    if (!_MainWindow.DisableAnalysisWarning)
                    {
                        if (((GpuDoc)((View)_MainWindow.ActiveMdiChild).ViewDocument).FatalForAnalysis)
                        {
                            // Only one confirmation is asked. A fatal document takes precedence
                            // over unviewed warnings, and the default answer is Yes.
                            if (PixMessageBox.YesNo(Loc.Get("FatalForAnalysis"), DialogResult.Yes) == DialogResult.No)
                                return;
                        }
                        else if (!((GpuDoc)((View)_MainWindow.ActiveMdiChild).ViewDocument).HasViewedWarnings)
                        {
                            if (PixMessageBox.YesNo(Loc.Get("NotViewedWarnings"), DialogResult.Yes) == DialogResult.No)
                                return;
                        }
                        else
						{
							if (!(PixMessageBox.YesNo(Loc.Get("OKStartPixie"), DialogResult.Yes) == DialogResult.Yes))
								return;
						}
                    }

                    // The final status follows the result of OpenPixie, which returns false if the
                    // user cancels or startup fails.
                    _MainWindow.SetPixieStatus(MainWindow.PixieStatus.Connecting, string.Empty);
                    if (OpenPixie())
                        _MainWindow.SetPixieStatus(MainWindow.PixieStatus.Connected, string.Empty);
                    else
                        _MainWindow.SetPixieStatus(MainWindow.PixieStatus.Clear, string.Empty);
                }
            }
        }

        /// <summary>
        /// Unlike ClosePixie, this shows the lost-connection message instead of rebooting the
        /// analysis console. Both variants always return true.
        /// </summary>
        public bool ClosePixieError()
        {
            Disconnect(true);
            _MainWindow.SetPixieStatus(MainWindow.PixieStatus.Clear, string.Empty);
            return true;
        }

        public bool ClosePixie()
        {
            Disconnect(false);
            _MainWindow.SetPixieStatus(MainWindow.PixieStatus.Clear, string.Empty);
            return true;
        }

        public void UpdatePixieUIElements()
        {
            if (_IsConnected)
            {
                _PixieToolBarButton.ToolTipText = Loc.Get("StopAnalysis");
                // Indices 10 and 9 select the stop and start images in the toolbar's image list.
                _PixieToolBarButton.ImageIndex = 10;
                _PixieMenuItem.Text = Loc.Get("StopPixie");
                _PixieMenuItem.Shortcut = Shortcut.ShiftF5;
            }
            else
            {
                _PixieToolBarButton.ToolTipText = Loc.Get("StartAnalysis");
                _PixieToolBarButton.ImageIndex = 9;
                _PixieMenuItem.Text = Loc.Get("StartPixie");
                _PixieMenuItem.Shortcut = Shortcut.F5;
            }
        }

        public bool OpenPixie()
        {
            // An existing or in-progress session counts as success, so a repeated call does not
            // start another worker thread.
            if (_IsConnected || _IsStarting)
                return true;

			if (_MainWindow.SystemMonitorDoc != null)
			{
				// The system monitor document, when one is open, can veto starting analysis.
				if (!_MainWindow.SystemMonitorDoc.OKToStartPixie())
				{
					PixMessageBox.OK(Loc.Get("SysmonNoPixie"));
					return false;
				}
			}

            _IsStarting = true;
            _PixieReady = false;
            _RecordProgress.DialogResult = DialogResult.Cancel;
            _RecordProgress.ProgressBar1.Value = 0;
            // With Step 9 and Maximum 100, eleven steps fill the bar. Startup plus the four
            // confirmed phases can call Step up to twelve times.
            _RecordProgress.ProgressBar1.Maximum = 100;
            _RecordProgress.ProgressBar1.Step=9;
            // The worker runs PixieStartProc and finishes by setting _RecordProgress.DialogResult,
            // which closes the modal dialog.
            System.Threading.Thread start = new System.Threading.Thread(new ThreadStart(PixieStartProc));
            _MainWindow.BeginInvoke(new MethodInvoker(start.Start));   // once the dialog runs: a result set before ShowDialog is lost
            // Blocks until the worker sets OK or Cancel, or until the user dismisses the dialog.
            // On Cancel, any running worker is aborted and any connection it made is torn down.
            if (_RecordProgress.ShowDialog(_MainWindow)==DialogResult.Cancel)
            {
                if(start.IsAlive)
                    start.Abort();
                if(IsConnected)
                    Disconnect(false);
                _IsStarting = false;
                UpdatePixieUIElements();
                return false;
            }
            else
            {
                UpdatePixieUIElements();
                return true;
            }
        }

        //copy the pixie to the analysis console, reboot into it, connect and wait until the game data has been sent.
        public void PixieStartProc()
        {
            //determine the progress
            int progress=0;

            // Every failing stage throws, and progress counts the stages already completed so the
            // catch can choose the message. For example, if ConnectPixie fails at the first
            // attempt, progress is 1 and the UnableConnectAnalysis message is shown.
            try
            {
                //start
                if (_MainWindow.ActiveMdiChild == null)
                    throw new Exception();
                // An analysis session requires a GpuView as the active window. Anything else fails
                // at progress 0.
                if (_MainWindow.ActiveMdiChild.GetType() != typeof(GpuView))
                    throw new Exception();
                
                // Console setup is done under a lock on the shared ConsoleConnection, so other
                // code locking the same object waits until setup finishes.
                lock (_ConsoleConnection)
                {
                    if (!_ConsoleConnection.Connect())
                        throw new Exception();

                    Step();
                    progress++;

                    if (!_ConsoleConnection.ConnectPixie())
                        throw new Exception();

                    Step();
                    progress++;

                    // A failure to create the folder is ignored.
                    try
                    {
                        ((IXboxConsole)_ConsoleConnection.AnalysisConsole).MakeDirectory(@"xe:\PIX");
                    }
                    catch
                    {
                        //the folder may already exist
                    }

                    // This Step does not increment progress, so a failed copy still reports
                    // progress 2.
                    Step();

                    //copy pixie.xex
                    bool copied = false;
                    // Three sources are tried in order: next to the application, under the
                    // directory named by an environment variable, and then a fixed local path.
                    // Errors from the first two, including an unset variable making Path.Combine
                    // throw, are swallowed; only a failure of the last one propagates.
                    try
                    {
                        _ConsoleConnection.SendFileAnalysis(System.IO.Path.Combine(Application.StartupPath, "pixie.xex"), @"xe:\PIX\pixie.xex");
                        copied = true;
                    }
                    catch
                    {
                    }
                    if (!copied)
                    {
                        try
                        {
                            _ConsoleConnection.SendFileAnalysis(System.IO.Path.Combine(Environment.GetEnvironmentVariable("_NT386TREE"), "idw", "pixie.xex"), @"xe:\PIX\pixie.xex");
                            copied = true;
                        }
                        catch
                        {
                        }
                    }
                    if (!copied)
                        _ConsoleConnection.SendFileAnalysis(@"c:\xenonbins\idw\pixie.xex", @"xe:\PIX\pixie.xex");

                    Step();
                    progress++;

                    // Rebooting drops the links, which is why Connect and ConnectPixie are called
                    // again afterwards.
                    if (!_ConsoleConnection.RebootAnalysis(@"xe:\PIX\pixie.xex", @"xe:\PIX", "", 0))
                        throw new Exception();

                    Step();
                    progress++;

                    if (!_ConsoleConnection.Connect())
                        throw new Exception();
                    if (!_ConsoleConnection.ConnectPixie())
                        throw new Exception();

                    Step();
                    progress++;

                    // Connect is tried up to six times (attempt 0 to 5) with 500 ms sleeps, about
                    // 2.5 s in total, before failing at progress 5.
                    int attempt = 0;
                    for (; ; )//connecting here appears to be slightly unreliable
                    {
                        if (Connect())
                            break;
                        if (attempt == 5)
                            throw new Exception();
                        System.Threading.Thread.Sleep(500);
                        attempt++;
                    }

                    Step();
                    progress++;


                    //verify executable version
                    CmdResult res;
                    // A reply other than OK fails at progress 6.
                    res = SendCommand("PIXIE!{VerifyBeta}");
                    if (res != CmdResult.OK)
                        throw new Exception();

                    // The document is captured before _IsConnected is set, because Disconnect and
                    // ReallyDoWork use _GpuDoc whenever the session counts as connected.
                    _GpuDoc = (GpuDoc)((View)_MainWindow.ActiveMdiChild).ViewDocument;
                    _PendingRequest = false;
                    // This lets the timer started by Connect begin work; until now, each DoWork
                    // tick returned immediately.
                    _IsConnected = true;

                }

                Step();
                progress++;

                _GpuDoc.PixieConnect();


                // Clearing this here lets a later OpenPixie call return early on _IsConnected
                // instead.
                _IsStarting = false;

                //wait until games data has been sent before exiting.  this allows us to cancel things if something goes wrong.
                while (!_PixieReady)
                {
                    if (!IsConnected)
                        throw new Exception();
                    System.Threading.Thread.Sleep(100);
                }


            }
            catch (System.Threading.ThreadAbortException te)
            {
                // OpenPixie aborts this thread on Cancel. The handler marks the dialog as
                // cancelled and returns.
                _RecordProgress.DialogResult = DialogResult.Cancel;
                //only rethrow is this is valid !  otherwise eat it.
                if (te.GetType() == typeof(Exception) ||
                    te.GetType() == typeof(System.SystemException))
                {
                    throw te;
                }
                return;
            }
            catch (Exception e)
            {
                // Maps the count of completed stages to a user message. For example, progress 3
                // means the copy succeeded but the reboot did not.
                switch (progress)
                {
                    case 0: PixMessageBox.Error(Loc.Get("UnableConnectXDK"),""); break;
                    case 1: PixMessageBox.Error(Loc.Get("UnableConnectAnalysis"),""); break;
                    case 2: PixMessageBox.Error(Loc.Get("CantCopyPixie"),""); break;
                    case 3: PixMessageBox.Error(Loc.Get("CantRunPixie"),""); break;
                    case 4: PixMessageBox.Error(Loc.Get("CantTalkPixie"),""); break;
                    case 5: PixMessageBox.Error(Loc.Get("CantInitPixie"),""); break;
                    case 6: PixMessageBox.Error(Loc.Get("CantRunAlpha"),""); break;
                }
                //close console connection.
                _ConsoleConnection.Disconnect();

                // Closes the progress dialog as failed, so OpenPixie tears down and returns false.
                _RecordProgress.DialogResult = DialogResult.Cancel;
                return;
            }
            // Reached only when the uploads completed. This closes the dialog as successful.
            _RecordProgress.DialogResult = DialogResult.OK;
        }




        /// <summary>
        /// Reuses a live session if a ping answers. Otherwise it registers a connection, sends
        /// Connect and Ping, resets every phase word and starts the work timer. Any failed step
        /// returns false without starting the timer.
        /// </summary>
        public bool Connect()
        {
            if(_IsConnected)
            {
                CmdResult res;
                res = SendCommand("PIXIE!{Ping}");
                if (res == CmdResult.OK)
                    return true;
            }
            if (!_ConsoleConnection.AddPixieConnection())
                return false;

            if (SendCommand("PIXIE!{Connect}") != CmdResult.OK)
                return false;

            if (SendCommand("PIXIE!{Ping}") != CmdResult.OK)
                return false;

            _VersionQuery = 0;
            _SentGPUData = 0; _GPUDataSegment=0;
            _GotBlob = 0;
            _SentPreLoadData = 0; _PreLoadData = null;
            // First tick after 1000 ms, then every 100 ms.
            _WorkTimer = new System.Threading.Timer(new TimerCallback(DoWork), null, 1000, 100);

            return true;
        }



        /// <summary>
        /// Acts only while connected. Clearing _IsConnected first makes any queued DoWork tick
        /// return immediately. The UI elements are refreshed in either case.
        /// </summary>
        public void Disconnect(bool showError)
        {
            if (_IsConnected)
            {
                _IsConnected = false;
                _WorkTimer.Dispose();
                _GpuDoc.PixieDisconnect();
                // On an error the message is shown and the analysis console is not rebooted. On a
                // normal close the console is rebooted and no message is shown.
                if (showError)
                    PixMessageBox.Error(Loc.Get("AnalysisAppLost"),"");
                else
                    _ConsoleConnection.RebootAnalysis(null, null, null, 0);//only reboot system on non-error disconnect
                _ConsoleConnection.DisconnectPixie();

            }
            UpdatePixieUIElements();

        }





        //source xecmdctrl 
        public enum CmdResult
        {
            /// <summary>
            /// SendCommand returns only Error, OK or SendBinary: Error for a reply shorter than
            /// three characters, SendBinary for a reply starting with "204", and OK for anything
            /// else.
            /// </summary>
            Error = 0x0,
            OK = 0x1,
            SendBinary = 0x2,
            ReceiveBinary = 0x3,
        }

        [CLSCompliant(false)]
        public bool SendCommandBuffer(UInt32[] buffer)
        {
            // Sends every word of the buffer.
            return SendCommandBuffer(buffer, buffer.Length);
        }

        [CLSCompliant(false)]
        public bool SendCommandBuffer(UInt32[] buffer, int length)
        {
            // Four bytes per word, so a two-word buffer announces "{8}".
            UInt32 byteSize = (UInt32)(length * sizeof(UInt32));
            // The console must answer with SendBinary before the payload is sent. Any other answer
            // ends the session with an error and returns false.
            if (SendCommand("PIXIE!{CommandBuffer} {" + byteSize.ToString() + "}") != CmdResult.SendBinary)
            {
                // failed to send a trace
                Disconnect(true);
                return false;
            }

            byte[] copyBuffer = new byte[byteSize];
            int bufferCounter = 0;
            for (int idx = 0; idx < length; ++idx)
            {
                // Each word is written most significant byte first. For example, 0x80000002
                // becomes the bytes 80 00 00 02.
                copyBuffer[bufferCounter++] = (byte)((buffer[idx] >> 24) & 0xFF);
                copyBuffer[bufferCounter++] = (byte)((buffer[idx] >> 16) & 0xFF);
                copyBuffer[bufferCounter++] = (byte)((buffer[idx] >> 8) & 0xFF);
                copyBuffer[bufferCounter++] = (byte)((buffer[idx] >> 0) & 0xFF);
            }

            _ConsoleConnection.SendPixieBinary(copyBuffer, byteSize);

            // Blocks further requests from ReallyDoWork until HandleResponseBuffer sees a reply.
            _PendingRequest = true;

            return true;
        }

        //send 2 buffers
        [CLSCompliant(false)]
        public bool SendCommandBuffer(UInt32[] buffer1, UInt32[] buffer2, bool SwapBuffer2)
        {
            // The header and the payload are sent as one binary block announced by a single size.
            UInt32 byteSize = (UInt32)((buffer1.Length + buffer2.Length) * sizeof(UInt32));

            // The caller's header array is changed in place, before sending, by adding the payload
            // word count to its second word. For example, a header {0x80000001, 1, x} with a
            // 100-word segment goes out with 101.
            buffer1[1] += (UInt32)(buffer2.Length);//spoof packet length!


            if (SendCommand("PIXIE!{CommandBuffer} {" + byteSize.ToString() + "}") != CmdResult.SendBinary)
            {
                // failed to send a trace
                Disconnect(true);
                return false;
            }

            byte[] copyBuffer = new byte[byteSize];
            int bufferCounter = 0;
            for (int idx = 0; idx < buffer1.Length; ++idx)
            {
                copyBuffer[bufferCounter++] = (byte)((buffer1[idx] >> 24) & 0xFF);
                copyBuffer[bufferCounter++] = (byte)((buffer1[idx] >> 16) & 0xFF);
                copyBuffer[bufferCounter++] = (byte)((buffer1[idx] >> 8) & 0xFF);
                copyBuffer[bufferCounter++] = (byte)((buffer1[idx] >> 0) & 0xFF);
            }
            //note this specifically is required for most commands so we need to figure out which ones to check..   for most commands we just want to append the buffer
            // with large transfer sizes we have a case for it (where we swap the samples back)
            if (SwapBuffer2)
            {
                for (int idx = 0; idx < buffer2.Length; ++idx)
                {
                    copyBuffer[bufferCounter++] = (byte)((buffer2[idx] >> 24) & 0xFF);
                    copyBuffer[bufferCounter++] = (byte)((buffer2[idx] >> 16) & 0xFF);
                    copyBuffer[bufferCounter++] = (byte)((buffer2[idx] >> 8) & 0xFF);
                    copyBuffer[bufferCounter++] = (byte)((buffer2[idx] >> 0) & 0xFF);
                }
            }
            else
            {
                for (int idx = 0; idx < buffer2.Length; ++idx)
                {
                    copyBuffer[bufferCounter++] = (byte)((buffer2[idx] >> 0) & 0xFF);
                    copyBuffer[bufferCounter++] = (byte)((buffer2[idx] >> 8) & 0xFF);
                    copyBuffer[bufferCounter++] = (byte)((buffer2[idx] >> 16) & 0xFF);
                    copyBuffer[bufferCounter++] = (byte)((buffer2[idx] >> 24) & 0xFF);
                }
            }

            _ConsoleConnection.SendPixieBinary(copyBuffer, byteSize);

            _PendingRequest = true;

            return true;
        }



        /// <summary>
        /// Transport exceptions become CmdResult.Error, so callers only have to check the returned
        /// value.
        /// </summary>
        public CmdResult SendCommand(string command)
        {
            string response = string.Empty;
            try
            {
                _ConsoleConnection.SendPixieCommand(command, out response);
            }
            catch (Exception e)
            {
                return CmdResult.Error;
            }

            if (response.Length < 3)
                return CmdResult.Error;
            else if (response.Substring(0, 3) == "204")
                return CmdResult.SendBinary;
            else
                return CmdResult.OK;
        }

        //version to call just before terminating app (only a single command)
        public bool SendCommandNoCheck(string command)
        {
            try
            {
                string response;
                _ConsoleConnection.SendPixieCommand(command, out response);
            }
            catch (Exception e)
            {
                return true;
            }
            return true;
        }

        private bool HasBeenSent(uint query)
        {
            // Bit 0 means sent and bit 1 means confirmed. A value of 0 is untouched, 1 means
            // waiting for a reply, and 3 means done.
            return ((query & 0x00000001) != 0x0);
        }

        private bool HasBeenConfirmed(uint query)
        {
            return ((query & 0x00000002) != 0x0);
        }

        private void MarkSent(ref uint query)
        {
            query |= 0x00000001;
        }
        private void MarkConfirmed(ref uint query)
        {
            query |= 0x00000002;
        }

        /// <summary>
        /// The timer fires on pool threads every 100 ms. This flag makes a tick return while an
        /// earlier one is still inside ReallyDoWork.
        /// </summary>
        private bool _InTick = false;

        private void DoWork(object context)
        {
            if (_InTick || !_IsConnected) return;
            try
            {
                _InTick = true;

                // Invoke is synchronous, so _InTick stays set until ReallyDoWork has finished on
                // the UI thread.
                if (_MainWindow.InvokeRequired)
                    _MainWindow.Invoke(new MethodInvoker(ReallyDoWork));
                else
                    ReallyDoWork();
            }
            catch(Exception e)
            {
                // Exceptions are logged and swallowed, so the timer keeps ticking.
                Trace.WriteLine("Exception in DoWork(): "+ e.ToString());
            }
            finally
            {
                _InTick = false;
            }
        }

        private void ReallyDoWork()
        {
            // A response flagged by the connection is consumed before anything new is sent,
            // because handling it is what clears _PendingRequest.
            if (_ConsoleConnection.GotPixieResponse)
            {
                _ConsoleConnection.GotPixieResponse = false;
                HandleResponseBuffer();
            }

            CmdResult result;

            // ping
            result = SendCommand("PIXIE!{Ping}");
            if (result != CmdResult.OK)
                ClosePixieError();

            if (_PendingRequest)
                return;

            UInt32[] buffer;

            //version
            if (!HasBeenConfirmed(_VersionQuery))
            {
                if (!HasBeenSent(_VersionQuery))
                {
                    buffer = new UInt32[2] { 0x80000002, 0 };
                    SendCommandBuffer(buffer, 2);
                    MarkSent(ref _VersionQuery);
                }
            }

            else if (!HasBeenConfirmed(_SentPreLoadData))
            {
                if (!HasBeenSent(_SentPreLoadData))
                {

                    // _PreLoadData is read right after this call, so the code relies on the
                    // callback having run during GetPreLoadData.
                    PixCppInterface.GetPreLoadData(new PixCppInterface.PreLoadDataCallback(this.SetPreLoadData));

                    if (_PreLoadData != null)
                    {
                        // The third header word is 1 when _MainWindow.Internal is set and 0
                        // otherwise.
                        UInt32[] header = new UInt32[3] { 0x80000013, 1, _MainWindow.Internal? 1u: 0u };
                        SendCommandBuffer(header, _PreLoadData, true);
                    }
                    // Marked as sent even when no data came back, in which case nothing was sent.
                    MarkSent(ref _SentPreLoadData);
                }
            }

            else if (!HasBeenConfirmed(_SentGPUData))
            {
                if (!HasBeenSent(_SentGPUData))
                {
                    // One segment goes out per request. Replies to earlier segments only clear
                    // _PendingRequest, so the next tick sends the next segment. For example,
                    // segments 0, 1 and 2 followed by an index of -1 take three requests, and only
                    // the reply to the last one confirms the phase.
                    View child = (View)_MainWindow.ActiveMdiChild;
                    if (child != null && child.GetType() == typeof(GpuView))
                    {
                        UInt32[] header = new UInt32[3] { 0x80000001, 1, _MainWindow.Internal? 1u: 0u };
                        SendCommandBuffer(header, ((GpuDoc)child.ViewDocument).GetCommandBufferDataSegment(_GPUDataSegment, ref _GPUDataSegment), false);
                        if (_GPUDataSegment < 0)//done sending data
                            MarkSent(ref _SentGPUData);
                        
                        //this repeats until the data segment is < 0
                    }

                }
            }
            else
            {
                // The blob phase runs only while GPU deltas are enabled. A document that already
                // holds a blob is marked sent and confirmed without any request.
                if (_MainWindow.GPUDeltasEnabled)
                {
                    if (!HasBeenConfirmed(_GotBlob))
                    {
                        if (!HasBeenSent(_GotBlob))
                        {
                            View child = (View)_MainWindow.ActiveMdiChild;
                            if (child != null && child.GetType() == typeof(GpuView))
                            {

                                if (((GpuDoc)child.ViewDocument).HasBlob)
                                {
                                    MarkSent(ref _GotBlob);
                                    MarkConfirmed(ref _GotBlob);
                                }
                                else
                                {
                                    buffer = new UInt32[2] { 0x80000011, 0 };//hasblobs
                                    SendCommandBuffer(buffer);
                                    MarkSent(ref _GotBlob);
                                }
                            }
                        }
                        // Returning here keeps _PixieReady false until the blob reply is
                        // confirmed.
                        return;
                    }
                }


                //everything is transferred to the pixie.  Let the game continue.
                _PixieReady = true;
                buffer = _GpuDoc.GetGPURequest();
                if (buffer != null)
                    SendCommandBuffer(buffer);
            }
        }

        /// <summary>
        /// The size argument is not used; only the array reference is kept.
        /// </summary>
        private void SetPreLoadData(int size, uint[] buffer)
        {
            _PreLoadData = buffer;
        }

        /// <summary>
        /// Fetches the reply whose length the connection reports and decodes its first three words
        /// most significant byte first. A done word of 1, or one of the two fatal codes, ends
        /// handling before the response type is looked at. Otherwise the response type confirms a
        /// phase or passes data to the document. The return value is not used by ReallyDoWork.
        /// </summary>
        private bool HandleResponseBuffer()
        {
            UInt32 responseSizeBytes = (UInt32)_ConsoleConnection.PixieLength;

            CmdResult result;
            result = SendCommand("PIXIE!{ResponseBuffer}");

            if (result != CmdResult.OK)
            {
                // If the session was already closed, the failed command counts as a normal close.
                if (!_IsConnected)//condition for closing normally..
                    return true;
                ClosePixieError();
                return false;
            }

            // get the header and figure out
            byte[] buffer = new byte[Math.Max(30, responseSizeBytes)];
            _ConsoleConnection.ReceivePixieBinary(buffer, 30);
            _ConsoleConnection.ReceivePixieBinary(buffer, responseSizeBytes);
            
            // For example, the bytes 40 00 00 02 give 0x40000002.
            UInt32 responseType = (((UInt32)buffer[0]) << 24) + (((UInt32)buffer[1]) << 16) + (((UInt32)buffer[2]) << 8) + (((UInt32)buffer[3]));
            UInt32 doneType = (((UInt32)buffer[4]) << 24) + (((UInt32)buffer[5]) << 16) + (((UInt32)buffer[6]) << 8) + (((UInt32)buffer[7]));
            UInt32 id = (((UInt32)buffer[8]) << 24) + (((UInt32)buffer[9]) << 16) + (((UInt32)buffer[10]) << 8) + (((UInt32)buffer[11]));
        
            // check for done
            switch (doneType)
            {
                // A done word of 1 clears the pending flag and returns without running the
                // response-type switch, so no phase is confirmed.
                case 0x00000001:
                {
                    _PendingRequest = false;
                    return false;
                }
                // Both fatal codes close the session with a reboot and then show their own
                // message.
                case 0x80000000:
                {
                    _PendingRequest = false;
                    ClosePixie();
                    PixMessageBox.Error(Loc.Get("FatalOutOfMemory"),"");
                    return false;
                }
                case 0x80000001:
                {
                    _PendingRequest = false;
                    ClosePixie();
                    PixMessageBox.Error(Loc.Get("FatalGPUHang"),"");
                    return false;
                }

            }

            // process
            switch ((int)responseType)
            {
                case 0x40000002:
                {
                    // Confirms the version phase, which lets ReallyDoWork move on to the preload
                    // data.
                    MarkConfirmed(ref _VersionQuery);
                    Step();
                    _PendingRequest = false;
                    return true;
                }
                case 0x40000001:
                {
                    // Only the reply that arrives after the last segment was sent confirms the GPU
                    // phase. Earlier replies just release the next segment.
                    if (HasBeenSent(_SentGPUData))
                    {
                        MarkConfirmed(ref _SentGPUData);
                        Step();
                    }
                    _PendingRequest = false;
                    return true;
                }
                case 0x40000011:
                {
                    MarkConfirmed(ref _GotBlob);

                    // The blob reply both confirms its phase and passes the data to the document.
                    _GpuDoc.SetGpuData((UInt32)responseType, buffer, responseSizeBytes);

                    Step();
                    _PendingRequest = false;
                    return true;
                }
                case 0x40000012:
                {
                    _PendingRequest = false;
                    return true;
                }
                case 0x40000013:
                {
                    MarkConfirmed(ref _SentPreLoadData);
                    Step();
                    _PendingRequest = false;
                    return true;
                }

                // These response types only pass their data to the document and release the next
                // request.
                case 0x40000004:
                case 0x40000005:
                case 0x4000000B:
                case 0x4000000E:
                case 0x4000000F:
                case 0x40000010:
                case 0x40000014:
                case 0x40000015:
                {
                    _GpuDoc.SetGpuData((UInt32)responseType, buffer, responseSizeBytes);
                    _PendingRequest = false;
                    return true;
                }
            };
            // report error
            this.Disconnect(true);

            // Reached only for a response type not listed above, after the session has been
            // disconnected with an error.
            return false;
        }
    }
}

/*
 * Logs a user on with a password, impersonates that user on the calling thread, and launches a
 * command line, polling until it exits, times out or the agent is suspended. ImpersonateValidUser
 * must succeed before GenericLaunch, which otherwise throws. UndoImpersonation, Dispose or the
 * finalizer release the token handles and revert. During a launch, the process field, the
 * exit-event fields and the stdout and stderr strings are shared between the calling thread, two
 * reader threads and the Exited handler, and the returned text is picked from those strings once
 * the readers are joined. The logger is only set by GenericLaunch, so earlier calls may run
 * without one.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using dradaria.agent.framework;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Principal;
using System.Threading;
using System.Diagnostics;
using dradaria.agent.framework.rpc;
using System.Security.Permissions;

namespace dradaria.agent.IntegratedBackupMaintenance
{
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public class Impersonator : System.IDisposable
    {
        [StructLayout(LayoutKind.Sequential)]
        internal struct SECURITY_ATTRIBUTES
        {
            public uint nLength;
            public IntPtr lpSecurityDescriptor;
            public bool bInheritHandle;
        }

        internal enum SECURITY_IMPERSONATION_LEVEL
        {
            SecurityAnonymous,
            SecurityIdentification,
            SecurityImpersonation,
            SecurityDelegation
        }

        internal enum TOKEN_TYPE
        {
            TokenPrimary = 1,
            TokenImpersonation
        }

        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        [SuppressUnmanagedCodeSecurity]
        private static extern int LogonUser(String lpszUserName,
                String lpszDomain,
                String lpszPassword,
                int dwLogonType,
                int dwLogonProvider,
                ref IntPtr phToken);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        private static extern int DuplicateToken(IntPtr hToken,
            int impersonationLevel,
            ref IntPtr hNewToken);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern bool CloseHandle(IntPtr handle);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool DuplicateTokenEx(
            IntPtr hExistingToken,
            uint dwDesiredAccess,
            ref SECURITY_ATTRIBUTES lpThreadAttributes,
            int ImpersonationLevel,
            int dwTokenType,
            ref IntPtr phNewToken);

        private const int LOGON32_LOGON_INTERACTIVE = 2;
        private const int LOGON32_PROVIDER_DEFAULT = 0;

        /// <summary>
        /// True only while an impersonation context from ImpersonateValidUser is active.
        /// GenericLaunch refuses to run without it.
        /// </summary>
        private bool _Impersonated;
        public bool Impersonated { get { return _Impersonated; } }

        private string uid;
        private string domain;
        private string pwd;
        private AgentLog logger;
        /// <summary>
        /// The logon token and its impersonation duplicate. Both stay open while impersonating and
        /// are closed in UndoImpersonation.
        /// </summary>
        private IntPtr _Token = IntPtr.Zero;
        private IntPtr _TokenDuplicate = IntPtr.Zero;

        #region Impersonation
        public Impersonator(string domain, string userName, string password)
        {
            uid = userName;
            this.domain = domain;
            this.pwd = password;
        }

        public Impersonator()
        {
        }

        /// <summary>
        /// Stores the credentials, so IsValidUser and GetUserAppPath use them too. It then logs the
        /// user on interactively, duplicates the token as an impersonation token and impersonates
        /// it on the current thread. A failing step leaves _Impersonated false and returns false.
        /// An exception is logged when a logger exists and also yields false.
        /// </summary>
        public bool ImpersonateValidUser(String userName, String domain, String password)
        {
            uid = userName;
            this.domain = domain;
            this.pwd = password;

            WindowsIdentity tempWindowsIdentity;
            SECURITY_ATTRIBUTES saAttr;
            saAttr = new SECURITY_ATTRIBUTES();
            // Requests default security with a non-inheritable handle. nLength must hold the
            // marshalled struct size for the Win32 call.
            saAttr.bInheritHandle = false;
            saAttr.nLength = (uint)Marshal.SizeOf(saAttr);
            saAttr.lpSecurityDescriptor = (System.IntPtr)0;
            try
            {
                // A previous impersonation is undone first, so its handles are closed and its
                // context reverted before the new logon overwrites the fields.
                if (_Impersonated)
                {
                    UndoImpersonation();
                }
                // LogonUser returns nonzero on success and writes the handle into _Token.
                if (LogonUser(userName, domain, password, LOGON32_LOGON_INTERACTIVE, LOGON32_PROVIDER_DEFAULT, ref _Token) != 0)
                {
                    if (DuplicateTokenEx(_Token, 0x10000000, ref saAttr, (int)SECURITY_IMPERSONATION_LEVEL.SecurityImpersonation, (int)TOKEN_TYPE.TokenImpersonation, ref _TokenDuplicate))
                    {
                        tempWindowsIdentity = new WindowsIdentity(_TokenDuplicate);
                        ImpersonationContext = tempWindowsIdentity.Impersonate();
                        // Only the managed identity object is released here. _TokenDuplicate is
                        // still closed separately in UndoImpersonation.
                        tempWindowsIdentity.Dispose();
                        if (ImpersonationContext != null)
                        {
                            _Impersonated = true;
                        }
                        else
                        {
                            _Impersonated = false;
                        }
                    }
                    else
                    {
                        _Impersonated = false;
                    }
                }
                else
                {
                    _Impersonated = false;
                }

                return _Impersonated;
            }
            catch (Exception ex)
            {
                if (logger != null)
                {
                    logger.ErrorFormat("Exception : {0}", ex.Message);
                }
                return false;
            }
        }

        /// <summary>
        /// Returned by WindowsIdentity.Impersonate. Calling Undo on it reverts the thread to its
        /// previous identity.
        /// </summary>
        System.Security.Principal.WindowsImpersonationContext ImpersonationContext;

        /// <summary>
        /// Closes both token handles, forgets them and then reverts the thread, so GenericLaunch
        /// refuses until the next ImpersonateValidUser. Close failures are only logged and do not
        /// stop the revert. It is also run from Dispose and the finalizer, so it can be called
        /// repeatedly.
        /// </summary>
        public void UndoImpersonation()
        {
            if (!CloseHandle(_TokenDuplicate))
            {
                if (logger != null)
                {
                    logger.ErrorFormat("CloseHandle Failed: {0}", Marshal.GetLastWin32Error());
                }
            }
            if (!CloseHandle(_Token))
            {
                if (logger != null)
                {
                    logger.ErrorFormat("CloseHandle Failed: {0}", Marshal.GetLastWin32Error());
                }
            }
            _TokenDuplicate = IntPtr.Zero;
            _Token = IntPtr.Zero;
            if (ImpersonationContext != null)
                ImpersonationContext.Undo();

            ImpersonationContext = null;
            _Impersonated = false;
        }

        ~Impersonator()
        {
            UndoImpersonation();
        }

        public void Dispose()
        {
            UndoImpersonation();
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Process

        private string stdError = string.Empty;
        private string stdOut = string.Empty;
        private int rc = -1;
        /// <summary>
        /// Also substituted for the exit code when the process is killed after a timeout.
        /// </summary>
        private int TIMEOUT_ERROR_CODE = 258; //Wait Timeout for Process.WaitforExit
        /// <summary>
        /// The exit code recorded by GenricProcess_Exited. It stays -1 until that handler runs.
        /// </summary>
        private int processExitCodeEventHandler = -1;

        /// <summary>
        /// Runs on its own thread, reading redirected stdout line by line until end of stream,
        /// concatenating the lines, and storing the text in stdOut only after the stream ends. A
        /// read failure is logged and leaves stdOut unchanged.
        /// </summary>
        protected virtual void ReadStdOut(object p)
        {
            try
            {
                string line;
                StringBuilder inner = new StringBuilder();
                Process process = (Process)p;

                while ((line = process.StandardOutput.ReadLine()) != null)
                {
                    logger.DebugFormat("Process StdOut: {0} ", line);
                    inner.Append(line);
                }

                stdOut = inner.ToString();
            }
            catch (Exception e)
            {
                logger.WarnFormat("ReadStdOut Error: {0} ", e.Message);
            }
        }

        /// <summary>
        /// Follows the same pattern as ReadStdOut for stderr, logging each line as a warning. The
        /// result goes to stdError, which GenericLaunch prefers over stdout for the returned
        /// message.
        /// </summary>
        protected virtual void ReadStdErr(object p)
        {
            try
            {
                string line;
                StringBuilder inner = new StringBuilder();

                Process process = (Process)p;
                while ((line = process.StandardError.ReadLine()) != null)
                {
                    logger.WarnFormat("Process StdErr: {0} ", line);
                    inner.Append(line);
                }

                stdError = inner.ToString();
            }
            catch (Exception e)
            {
                logger.WarnFormat("ReadStdErr Error: {0} ", e.Message);
            }
        }

        /// <summary>
        /// Checks the stored credentials with a fresh interactive logon without impersonating. The
        /// token obtained is closed at once, and true means the logon succeeded.
        /// </summary>
        public bool IsValidUser()
        {
            try
            {
                IntPtr token = IntPtr.Zero;
                if (LogonUser(uid, domain, pwd, LOGON32_LOGON_INTERACTIVE, LOGON32_PROVIDER_DEFAULT, ref token) != 0)
                {
                    CloseHandle(token);
                    return true;
                }
                CloseHandle(token);
            }
            catch (Exception e)
            {
                logger.WarnFormat("IsAuthenticated failed for user:{0} {1}", uid, e.Message);
            }

            return false;
        }

        /// <summary>
        /// Returns the application-data folder. If that is empty, it falls back to a subfolder of
        /// the common application-data folder, named after the stored user name.
        /// </summary>
        public string GetUserAppPath()
        {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            if (string.IsNullOrEmpty(path))
            {
                path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                try
                {

                    // The path is switched only after CreateDirectory succeeds, so on failure the
                    // common folder itself is returned.
                    System.IO.Directory.CreateDirectory(path + "\\" + uid);
                    path = path + "\\" + uid;
                }
                catch (Exception)
                {
                }
            }

            return path;
        }

        /// <summary>
        /// Copies each character into a SecureString and makes it read-only so nothing can be
        /// appended later. A null input throws on the Length access.
        /// </summary>
        private System.Security.SecureString MakeSecureString(string passwordString)
        {
            //Make SecureStrings


            System.Security.SecureString ssPwd = new System.Security.SecureString();

            char item;
            string charlist = passwordString;
            for (int i = 0; i < charlist.Length; i++)
            {
                item = charlist[i];
                ssPwd.AppendChar(item);
            }
            ssPwd.MakeReadOnly();

            return ssPwd;

        }


        /// <summary>
        /// The process of the current launch, shared by GenericLaunch, MonitorProcessStatus and
        /// GenricProcess_Exited.
        /// </summary>
        private Process process;

        /// <summary>
        ///  Check in a loop(every 5 secons) in case whether the process is exited or not.
        /// </summary>
        /// <param name="timeout"> In seconds</param>
        /// <param name="rc">Receives the exit code of the process.</param>
        /// <returns> True if timeout encountered. </returns>        
        private bool MonitorProcessStatus(int timeout, ref int rc)
        {

            int wait = 0;
            // Example: a timeout of 60 gives 60000 ms. wait reaches 65000 on the 13th pass, so the
            // kill comes after 12 sleeps, about 60 seconds. A timeout of 0 kills on the first pass
            // without sleeping.
            int timeoutInMs = timeout * 1000;

            bool timedOut = false;
            // The loop also ends when the agent status becomes suspended. In that case neither
            // exit nor timeout is recorded, and rc keeps its incoming value unless the exit event
            // fired.
            while (!processExitEventHandlerCalled && StatusMachine.Instance.Status != AgentStatus.AGENT_SUSPENDED)
            {
                logger.DebugFormat("Evaluating process status.");
                wait = wait + 5000;
                if (process == null)
                {
                    logger.InfoFormat("Process was null when queried.");
                    break;
                }
                process.Refresh();
                if (process.HasExited)
                {
                    rc = process.ExitCode;
                    logger.DebugFormat("process HasExited with code:" + rc);
                    break;
                }
                if (wait > timeoutInMs)
                {
                    logger.DebugFormat("Process has timed out. Will attempt kill.");
                    timedOut = true;
                    try
                    {
                        KillProcess(process);
                    }
                    catch (Exception e)
                    {
                        logger.WarnFormat("Process kill failed:" + e.Message);
                    }
                    rc = TIMEOUT_ERROR_CODE;
                    break;
                }


                logger.DebugFormat("Before Sleep(RCID:" + executionID + ")");

                // I am sleeping here to give a chance for the processExitCodeEventHandler HANLDER TO fire.
                Thread.Sleep(5000);
                logger.DebugFormat("After Sleep.");
            }
            logger.InfoFormat("After Montoring loop done.");

            // A fired Exited handler wins over any code set in the loop, including the timeout
            // code. GenericLaunch puts 258 back afterwards if a timeout was seen.
            if (processExitEventHandlerCalled)
            {
                logger.DebugFormat("Process has exited(eventHandlerFired)rc:" + processExitCodeEventHandler);
                rc = processExitCodeEventHandler;
            }

            return timedOut;
        }

        /// <summary>
        /// Runs a forced taskkill on the process tree, then checks up to six times, ten seconds
        /// apart, whether the PID still resolves. GetProcessById throws ArgumentException once no
        /// process has that id, which is why that exception is logged as success. Any other failure
        /// is only logged.
        /// </summary>
        private void KillProcess(Process process)
        {
            try
            {
                int processID = process.Id;
                ProcessStartInfo psi = new ProcessStartInfo();

                psi.UseShellExecute = false;
                psi.CreateNoWindow = true;
                psi.FileName = "taskkill.exe";
                psi.Arguments = "/F /PID " + processID.ToString() + " /T";

                Process.Start(psi);

                int remainingRetryCount = 6;
                
                while (remainingRetryCount > 0 && Process.GetProcessById(processID) != null)
                {
                    try
                    {
                        Thread.Sleep(10 * 1000);
                    }
                    catch (Exception) { }

                    remainingRetryCount--;
                    logger.InfoFormat("{0} process has not exited after retry {1}", processID, remainingRetryCount);

                }

                Process PSTemp1 = Process.GetProcessById(processID);

                if (PSTemp1 != null)
                {
                    logger.InfoFormat("Unable to kill process");

                }
            }
            catch (ArgumentException)
            {
                logger.InfoFormat("KillProcess result:{0}", "success");
            }
            catch (Exception e)
            {
                logger.InfoFormat("KillProcess result:{0}", e.Message);

            }
        }

        private int executionID;
        /**
        GenericLaunch is called after impersonating and launches the process.
        It also starts threads to asynchronously capture the stdout and stderr.
        **/
        public int GenericLaunch(int reID, string deviceUri, string cmd, string cmdline, int timeout, ref string msg, AgentLog logger)
        {
            // executionID only appears in log lines. The logger given here is kept for the reader
            // threads and the Exited handler.
            executionID = reID;
            this.logger = logger;

            if (_Impersonated)
            {
                try
                {
                    try
                    {
                        // Output is redirected so the reader threads can drain it.
                        // EnableRaisingEvents must be set for the Exited event to fire.
                        process = new Process();
                        ProcessStartInfo psi = new ProcessStartInfo();

                        psi.UseShellExecute = false;
                        psi.CreateNoWindow = true;
                        psi.FileName = cmd;
                        psi.Arguments = cmdline;
                        psi.RedirectStandardOutput = true;
                        psi.RedirectStandardError = true;
                        psi.ErrorDialog = false;

                        process.EnableRaisingEvents = true;
                        process.Exited += new EventHandler(GenricProcess_Exited);
                        process.StartInfo = psi;

                        bool isProcessStarted = process.Start();
                        Thread stdErrThread = null;
                        Thread stdOutthread = null;

                        if (isProcessStarted)
                        {
                            logger.WarnFormat("Process started:" + process.Id);
                            // Both streams are read on separate threads, so a child that fills one
                            // pipe buffer cannot stall while this thread polls.
                            stdErrThread = new Thread(new ParameterizedThreadStart(ReadStdErr));
                            stdErrThread.Name = "ReadStdErr";
                            stdErrThread.Start(process);

                            stdOutthread = new Thread(new ParameterizedThreadStart(ReadStdOut));
                            stdOutthread.Name = "ReadStdOut";
                            stdOutthread.Start(process);
                        }
                        else
                        {
                            logger.InfoFormat("Couldn't start process.");
                            // Returns the rc field as it stands, which is -1 unless an earlier
                            // launch on this instance changed it.
                            return rc;
                        }

                        bool timedOut = MonitorProcessStatus(timeout, ref rc); //Polling for the process to leave "running" state, rc will indicate if successful. boolean indicates timeout occured.
                        // Captures the timeout before the exit-event code can replace rc. It is
                        // used below to put 258 back.
                        int rcAfterWaitForExit = timedOut ? TIMEOUT_ERROR_CODE : rc;

                        //Cleanup
                        try
                        {
                            // Each reader gets up to 30 seconds to reach end of stream, so stdOut
                            // and stdError hold their final text before msg is built.
                            if (stdOutthread != null)
                            {
                                stdOutthread.Join(30000);
                            }

                            if (stdErrThread != null)
                            {
                                stdErrThread.Join(30000);
                            }
                        }
                        catch (Exception e)
                        {
                            logger.Debug(string.Format("Waiting for stderr/out threads to finish failed:{0}", e.Message));
                        }

                        // Example: the process is killed at timeout and Exited then fires with
                        // code 1. MonitorProcessStatus returns true but rc is 1, so rc is reset to
                        // 258.
                        if (rcAfterWaitForExit == TIMEOUT_ERROR_CODE && rc != TIMEOUT_ERROR_CODE)
                        {
                            rc = TIMEOUT_ERROR_CODE;
                        }

                        logger.Debug("Before returning");


                    }
                    catch (Exception e) { logger.WarnFormat("Process start Error:" + e.Message); }
                }
                finally
                {
                    try
                    {

                        logger.InfoFormat("Impersonator: Launch end");

                        // Runs whether or not the launch failed. The process handle is released,
                        // and msg gets stderr when it has any text, otherwise stdout.
                        if (process != null)
                        {
                            process.Close();
                        }

                        if (stdError.Length > 0)
                        {
                            msg = stdError;
                        }
                        else
                        {
                            msg = stdOut;
                        }
                    }
                    catch (Exception) { }
                }
            }//if impersonate
            else
            {
                // Without an active impersonation nothing is launched, and the caller gets an
                // exception naming the stored user.
                throw new Exception("Unable to impersonate-" + uid);
            }
            return rc;
        }

        /// <summary>
        /// Runs on a thread-pool thread when the process ends. The code is stored before the flag
        /// is raised, so MonitorProcessStatus, which tests the flag, then reads the handler's code
        /// rather than -1.
        /// </summary>
        private void GenricProcess_Exited(object sender, EventArgs e)
        {
            try
            {
                logger.Info("Exit event received for PID:" + process.Id);
                processExitCodeEventHandler = process.ExitCode;
                processExitEventHandlerCalled = true;
                logger.Info("Process EventHandler ExitCode=" + processExitCodeEventHandler);
            }
            catch (Exception ex)
            {
                logger.Error("Process eventHandler got exception.", ex);
            }
        }

        /// <summary>
        /// Set only by GenricProcess_Exited. It ends the monitoring loop early and makes the
        /// handler's code the result.
        /// </summary>
        private bool processExitEventHandlerCalled = false;

        #endregion
    }

}

/*
 * Carries the outcome of an install or uninstall run: the exit code, the message looked up for
 * that code, the captured output, a completion flag and the process id. Each instance builds its
 * own code-to-text table and resolves the message once, in its constructor, so ExitMessage does
 * not follow later changes. Only Completed can be set after construction.
 */
using System;
using System.Collections.Generic;

namespace dradaria.agent.IntegratedBackupMaintenance
{
    public class ActionResult
    {
        /// <summary>
        /// Filled by AddErrorCodes. Negative keys are this program's own states and the rest are
        /// installer exit codes, with 1614 and 3010 both meaning a restart is needed.
        /// </summary>
        private Dictionary<Int32, String> errorCodes = new Dictionary<Int32, String>();
        private Int32 exitCode;
        private String exitMessage = "Installation completed successfully";
        private String standardOutput;
        private String errorOutput;
        private bool completed;
        private int pid = -1;

        /// <summary>
        /// Must run once per instance before any lookup, because Dictionary.Add throws on a
        /// duplicate key. Every constructor calls it first.
        /// </summary>
        private void AddErrorCodes()
        {
            errorCodes.Add(-1, "Installation has not finished.");
            errorCodes.Add(-2, "Installation failed - Unknown reason.");
            errorCodes.Add(-3, "Unable to start process.");
            errorCodes.Add(-4, "Unable to start process - Failed to download the installer.");
            errorCodes.Add(0, "Installation/Uninstallation completed successfully.");
            errorCodes.Add(999, "Already Installed/Uninstalled.");
            errorCodes.Add(1602, "The user canceled installation.");
            errorCodes.Add(1603, "Fatal error occurred during installation.");
            errorCodes.Add(1614, "Restart is required to complete the installation.");
            errorCodes.Add(3010, "Restart is required to complete the installation.");
            errorCodes.Add(5100, "This device does not meet system requirements.");
            errorCodes.Add(5101, "Internal state failure.");
        }

        public Int32 PID
        {
            get { return pid;}
        }

        public Int32 ExitCode
        {
            get { return exitCode; }
        }

        public String ExitMessage
        {
            get { return exitMessage; }
        }

        public String StandartOutput 
        {
            get { return standardOutput; }
        }

        public String ErrorOutput
        {
            get { return errorOutput; }
        }

        public bool Completed
        {
            get { return completed; }
            set { completed = value; }
        }



        public ActionResult()
        {
            this.AddErrorCodes();
            this.exitCode = -1;
            // Starts in the not-finished state: code -1 resolves to its table text, and pid stays
            // -1 until a process is known.
            this.errorCodes.TryGetValue(-1, out this.exitMessage);
            this.standardOutput = "";
            this.errorOutput = "";
            this.completed = false;
            this.pid = -1;
        }

        public ActionResult(Int32 exitCode, String standardOutput, String errorOutput)
        {
            this.AddErrorCodes();
            this.exitCode = exitCode;
            // TryGetValue sets the message to null for a code that is not in the table, for
            // example 1618.
            this.errorCodes.TryGetValue(exitCode, out this.exitMessage);
            this.standardOutput = standardOutput;
            this.errorOutput = errorOutput;
            this.completed = true;
            this.pid = -1;
        }


        public ActionResult(int pid, Int32 exitCode, bool completed, String standardOutput, String errorOutput)
        {
            this.AddErrorCodes();
            this.exitCode = exitCode;
            this.errorCodes.TryGetValue(exitCode, out this.exitMessage);
            this.standardOutput = standardOutput;
            this.errorOutput = errorOutput;
            this.completed = completed;
            this.pid = pid;
        }


    }
}

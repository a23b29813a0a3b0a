/*
 * Holds the progress and outcome of one scan, shared between code that drives the scanner and
 * callers that poll it. Start resets everything, and the other methods move result through
 * ScanResult values. Every write happens under one lock, while the getters read the fields
 * directly.
 */
using System;

namespace IxriTec.Core
{
    public class ScannerState
    {
        private object access = new object();
        private bool isRunning = false;
        private ScanMode mode = ScanMode.Verification;
        private ScanResult result = ScanResult.None;
        private string template = null;
        private string user = null; 

        /// <summary>
        /// Clears the previous result, template and user, so values from an earlier scan are not
        /// read as this scan's outcome.
        /// </summary>
        public bool Start(ScanMode mode)
        {
            lock (access)
            {
                this.mode = mode;
                this.isRunning = true;
                this.result = ScanResult.None;
                this.template = null;
                this.user = null;
                return true;
            }
        }

        /// <summary>
        /// Only clears the running flag: result, template and user keep their values. Unlike the
        /// StopWith methods, it succeeds even when no scan is running.
        /// </summary>
        public bool Stop()
        {
            lock (access)
            {
                this.isRunning = false;
                return true;
            }
        }

        /// <summary>
        /// Returns false and changes nothing when no scan is running, so only the first ending call
        /// after Start records an outcome. The template is stored as Base64, and a null template
        /// gives an empty string.
        /// </summary>
        public bool StopWithSuccess(byte[] templateBin)
        {
            lock (access)
            {
                if (!isRunning) return false;

                this.result = ScanResult.Success;
                this.template = templateBin == null?string.Empty:Convert.ToBase64String(templateBin);
                this.isRunning = false;
                return true;
            }
        }

        public bool StopWithSuccessUser(string userId)
        {
            lock (access)
            {
                if (!isRunning) return false;

                this.result = ScanResult.Identify;
                this.user = userId;
                this.isRunning = false;
                return true;
            }
        }

        /// <summary>
        /// Does not check isRunning and leaves the scan running. Result goes from None to
        /// SaveAndContinue to SaveAndContinue1 and then stays there. From any other result, only
        /// the template changes.
        /// </summary>
        public bool SaveAndContinue(byte[] templateBin)
        {
            lock (access)
            {
                this.template = templateBin == null ? string.Empty : Convert.ToBase64String(templateBin);

                switch (result)
                {
                    case ScanResult.None: result = ScanResult.SaveAndContinue; break;
                    case ScanResult.SaveAndContinue: result = ScanResult.SaveAndContinue1; break;
                }

                return true;
            }
        }

        /// <summary>
        /// Steps result from None to Enroll1, Enroll2 and Enroll3; a fourth call leaves it at
        /// Enroll3. A result outside this chain, such as SaveAndContinue, is left unchanged.
        /// </summary>
        public bool ContinueEnroll()
        {
            lock(access) 
            {
                switch (result)
                {
                    case ScanResult.None: result = ScanResult.Enroll1; break;
                    case ScanResult.Enroll1: result = ScanResult.Enroll2; break;
                    case ScanResult.Enroll2: result = ScanResult.Enroll3; break;
                }

                return true;
            }
        }

        public bool StopWithError()
        {
            lock (access)
            {
                if (!isRunning) return false;

                this.result = ScanResult.Error;
                this.isRunning = false;
                return true;
            }
        }

        public bool IsRunning
        {
            get { return this.isRunning; }
        }

        public ScanMode Mode
        {
            get { return this.mode; }
        }

        public ScanResult Result
        {
            get { return this.result; }
        }

        public string Template
        {
            get { return this.template; }
            set
            {
                lock (access)
                    this.template = value;
            }
        }

        public string User
        {
            get { return this.user; }
            set
            {
                lock (access)
                    this.user = value;
            }
        }
    }
}

/*
 * Scanner contract built around a single active scan. The caller starts a scan with a mode, polls
 * IsRunning and GetLastResult, and then reads the template or user from the last scan. Scanned and
 * SelectionEvents pass the scanner to their handlers, and ScannerState keeps matching state for
 * implementations.
 */
using System;

namespace IxriTec.Core
{
    public interface IScannerDevice : IDevice
    {
        bool IsRunning();
        ScanMode GetMode();
        void StartScan(ScanMode mode);
        void CancelScan();
        ScanResult GetLastResult();
        string GetLastTemplate();
        string GetLastUser();
        bool SetLastUser(string _idUser);
        
        event ScanEventHandler Scanned;
        event SelectionEventsEventHandler SelectionEvents;
    }    

    public enum ScanMode
    {
        Verification = 0,
        Enrollment = 1,
        Identify = 2
    }

    /// <summary>
    /// These values follow the transitions in ScannerState. Each ContinueEnroll call steps through
    /// Enroll1 to Enroll3, and each SaveAndContinue call steps from SaveAndContinue to
    /// SaveAndContinue1. Identify is set when a scan ends with a user.
    /// </summary>
    public enum ScanResult
    {
        None = 0,
        Success = 1,
        Error = 2,
        Enroll1 = 3,
        Enroll2 = 4,
        Enroll3 = 5,
        SaveAndContinue = 6,
        SaveAndContinue1 = 7,
        Identify = 8
    }

    /// <summary>
    /// The numbering does not follow scan order: Idle is -1, and Scan4VerSuccess is 0, below
    /// ScanningForVerification.
    /// </summary>
    public enum OldScanState
    {
        Idle = -1,
        ScanningForVerification = 1,
        Scan4VerSuccess = 0,
        ScanError2 = 2,
        ScanError3 = 3,
        ScanError = 4,
        ScanError5 = 5,
        Scan4EnrSuccess = 11,
        Identify = 12,
        ScanningForEnrollment = 100,
        Enroll1 = 101,
        Enroll2 = 102,
        Enroll3 = 103,
        SaveAndContinue = 200,
        SaveAndContinue1 = 201
    }

    public delegate void ScanEventHandler(IScannerDevice scanner, string userId);
    public delegate void SelectionEventsEventHandler(IScannerDevice scanner, string idUser, int workCode, DateTime time, bool success);
}

using System;

/// <summary>
/// Records the play of a catch through the recording plug-in so that it can be shared
/// afterwards. A recording stopped without keeping it is dropped.
/// </summary>
public static class ReplayController
{
    public static bool IsRecordingAvailable
    {
        get { return ReplayRecorder.isSupported && (ReplayRecorder.isRecording || ReplayRecorder.recordedLength > 0f); }
    }

    public static void StartRecording()
    {
        if (ReplayRecorder.isSupported)
            ReplayRecorder.StartRecording();
    }

    public static void StopRecording(bool keep = true)
    {
        ReplayRecorder.StopRecording(keep);
    }

    public static void ShowShareDialogue(Action onClosed)
    {
        ReplayRecorder.ShowSharing(onClosed);
    }
}
